/*
 * Checks ExecuteScript in three ways: output is mapped into a typed result, a nonzero exit code
 * surfaces as an exception naming it, and Uninstall.ps1, read from the test output folder, reports
 * no success for an application that is not installed.
 */
using Xunit;

namespace MMInstaller.Tests;

public class PowerShellScriptRunnerTests
{
    [Fact]
    public void ExecuteScript_ReadsKeyValueLinesIntoTheResult()
    {
        // The script echoes the passed Version as "Installed Version: 3.2.1". The test expects
        // that key-value line to land in InstalledVersion.
        var script = "param([string]$Version)\nWrite-Output \"Installed Version: $Version\"";
        var parameters = new Dictionary<string, string> { { "Version", "3.2.1" } };

        var result = PowerShellScriptRunner.ExecuteScript<InstallResult>(script, parameters);

        Assert.Equal("3.2.1", result.InstalledVersion);
    }

    [Fact]
    public void ExecuteScript_ThrowsNamingTheExitCode_WhenTheScriptFails()
    {
        var ex = Assert.Throws<Exception>(() => PowerShellScriptRunner.ExecuteScript<InstallResult>("exit 3"));

        Assert.Contains("exit code 3", ex.Message);
    }

    [Fact]
    public void UninstallScript_ReportsNoSuccess_WhenTheApplicationIsNotInstalled()
    {
        var script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Uninstall.ps1"));
        var parameters = new Dictionary<string, string> { { "ApplicationName", "Application That Is Not Installed" } };

        var result = PowerShellScriptRunner.ExecuteScript<UninstallResult>(script, parameters);

        Assert.False(result.Success);
    }
}
