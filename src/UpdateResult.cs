/// <summary>
/// Carries a script's reported new version and its log lines.
/// </summary>
public class UpdateResult : IScriptResult
{
    public string? NewVersion { get; set; }
    public List<string> LogMessages { get; set; } = new List<string>();
}
