using System.Diagnostics;
using System.Security.Principal;
using System.Windows;

namespace MMInstaller;

public partial class App : Application
{
    /// <summary>
    /// If not elevated, an elevated copy is started and this one shuts down. If the user refuses,
    /// the warning is shown and this instance keeps running unelevated.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Check if the application is running as admin
        if (!UACHelper.IsRunAsAdministrator())
        {
            // Restart the app with elevated privileges
            UACHelper.RestartAsAdministrator();
        }
    }
}

public static class UACHelper
{
    public static bool IsRunAsAdministrator()
    {
        var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    public static void RestartAsAdministrator()
    {
        var exeName = Process.GetCurrentProcess().MainModule.FileName;
        // The "runas" verb only triggers the elevation prompt when UseShellExecute is true.
        ProcessStartInfo startInfo = new ProcessStartInfo(exeName)
        {
            Verb = "runas", // This makes the process run as an administrator
            UseShellExecute = true
        };

        // Declining the elevation prompt makes Process.Start throw, which lands in the catch.
        try
        {
            Process.Start(startInfo);
            Application.Current.Shutdown(); // Close the current instance
        }
        catch (Exception)
        {
            MessageBox.Show("The application must be run as administrator.", "Elevation Required", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
