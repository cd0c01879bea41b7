/// <summary>
/// Carries a script's reported success flag and its log lines.
/// </summary>
public class UninstallResult : IScriptResult
{
    public bool Success { get; set; }
    public List<string> LogMessages { get; set; } = new List<string>();
}
