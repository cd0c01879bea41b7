/*
 * Plain data holder for one published application release: its version, minimum version,
 * general-release flag, creation date, notes and URL.
 */
namespace MMInstaller.Models;
public class ApplicationVersion
{
    public int RSApplicationVersionId { get; set; }
    public string ApplicationId { get; set; }
    public string Version { get; set; }
    public string MinimumVersion { get; set; }
    public bool GeneralRelease { get; set; }
    public DateTime CreateDate { get; set; }
    public string Notes { get; set; }
    public string URL { get; set; }
}
