/*
 * Holds the general-release and beta entries read from the version-info JSON.
 */
namespace MMInstaller.Models;
public class ApplicationVersionInfo
{
    public ApplicationVersion ApplicationVersion { get; set; }
    public ApplicationVersion ApplicationVersionBETA { get; set; }
}
