/// <summary>
/// Carries a script's reported installed version and its log lines.
/// </summary>
public class InstallResult : IScriptResult
{
    public string? InstalledVersion { get; set; }
    public List<string> LogMessages { get; set; } = new List<string>();
}
