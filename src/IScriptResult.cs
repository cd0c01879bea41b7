/// <summary>
/// Contract for script results: a settable list of log messages.
/// </summary>
public interface IScriptResult
{
    List<string> LogMessages { get; set; }
}
