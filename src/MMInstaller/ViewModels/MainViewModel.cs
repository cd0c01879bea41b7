/*
 * Drives the installer window. It detects a local installation by scanning a Program Files (x86)
 * folder, fetches the latest general and beta versions, and exposes refresh, install, uninstall,
 * clear-log and close commands. Operations set IsBusy, which the command predicates read and whose
 * change triggers a command requery. Install reuses or downloads an installer in the user's
 * Downloads folder and runs it elevated; uninstall runs an embedded PowerShell script through
 * PowerShellScriptRunner and then deletes the matching folders. Progress is reported through
 * AddLogMessage, which appends a timestamped line to Log and mirrors it into ProgressMessage.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using MMInstaller.Helpers;
using MMInstaller.RelayCommands;
using MMInstaller.Utilities;
using Newtonsoft.Json;

namespace MMInstaller.ViewModels;

public class MainViewModel : INotifyPropertyChanged
{
    #region Log

    /// <summary>
    /// Accumulates the whole session log; Log rebuilds the string from it each time the binding
    /// reads it after AddLogMessage signals a change.
    /// </summary>
    private StringBuilder _logBuilder;
    public string Log => _logBuilder.ToString();

    #endregion Log

    #region ProgressBar

    private int _progress;
    private bool isBusy = false;
    private string progressMessage;

    public string ProgressMessage
    {
        get => progressMessage;
        set
        {
            if (progressMessage != value)
            {
                progressMessage = value;
                OnPropertyChanged(nameof(ProgressMessage));
            }
        }
    }

    public int Progress
    {
        get => _progress;
        set
        {
            if (_progress != value)
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }
    }

    public bool IsBusy
    {
        get => isBusy;
        set
        {
            if (isBusy != value)
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                // Leaving the busy state resets the bar, so the next operation starts from zero.
                if (!isBusy)
                {
                    Progress = 0;
                }
                // Notify the relevant commands to re-evaluate whether they can execute
                (UninstallCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
            }
        }
    }

    #endregion ProgressBar

    #region Properties

    private string generalVersion = "";
    private string betaVersion = "";
    private string mmVersionFound = string.Empty;

    public string GeneralVersion
    {
        get => generalVersion;
        set
        {
            if (generalVersion != value)
            {
                generalVersion = value;
                OnPropertyChanged(nameof(GeneralVersion));
            }
        }
    }

    public string BETAVersion
    {
        get => betaVersion;
        set
        {
            if (betaVersion != value)
            {
                betaVersion = value;
                OnPropertyChanged(nameof(BETAVersion));
                OnPropertyChanged(nameof(VersionInstalled));
            }
        }
    }

    public string VersionInstalled
    {
        get
        {
            // Evaluated in order: no files gives the not-installed text; otherwise a found version
            // above the general release reads as beta, an equal one as general, anything else as
            // older. E.g. general 3.1.0 with found 3.2.0 gives 'BETA Version', found 3.0.5 gives
            // 'Older Version'. If either string is not dotted integers, e.g. 'unknown', both
            // checks are false and it reads as older.
            return MMFilesFound ? IsBetaVersionInstalled ? "BETA Version" : IsGeneralVersionInstalled ? "General Version" : "Older Version" : "MM Not Installed";
        }
    }

    public string MMVersionFound
    {
        get => mmVersionFound;
        set
        {
            if (mmVersionFound != value)
            {
                mmVersionFound = value;
                OnPropertyChanged(nameof(MMVersionFound));
                OnPropertyChanged(nameof(VersionInstalled));
            }
        }
    }

    private bool mmFilesFound;

    public bool MMFilesFound
    {
        get => mmFilesFound;
        set
        {
            if (mmFilesFound != value)
            {
                mmFilesFound = value;
                OnPropertyChanged(nameof(MMFilesFound));
                OnPropertyChanged(nameof(VersionInstalled));
            }
        }
    }

    /// <summary>
    /// True when the found version is numerically above the general release, e.g. found 3.2 against
    /// general 3.1.9; BETAVersion is not consulted.
    /// </summary>
    public bool IsBetaVersionInstalled => VersionComparer.IsUpdateRequired(GeneralVersion, MMVersionFound);

    /// <summary>
    /// Segment-wise equality where missing segments count as zero, so '3.1' equals '3.1.0'.
    /// </summary>
    public bool IsGeneralVersionInstalled => VersionComparer.AreVersionsEqual(GeneralVersion, MMVersionFound);

    #endregion Properties

    #region CommandButtons

    public ICommand RefreshDataCommand { get; }
    public ICommand UninstallCommand { get; }
    public ICommand InstallCommand { get; }
    public ICommand ClearLogCommand { get; }
    public ICommand CloseWindowCommand { get; }

    public MainViewModel()
    {
        _logBuilder = new StringBuilder();

        // Refresh clears the log first; every command except Close is disabled while IsBusy is
        // true.
        RefreshDataCommand = new AsyncRelayCommand(async () => { ClearLog(); await RefreshDataAsync(); }, () => !IsBusy);
        UninstallCommand = new AsyncRelayCommand(async () => await UninstallLocalVersionAsync(), () => MMFilesFound && !IsBusy);
        // The command parameter picks the release: CanInstall compares it exactly with 'General'
        // or 'Beta', while InstallVersionFromWeb only checks its first letter.
        InstallCommand = new AsyncRelayCommand<string>(InstallVersionFromWeb, CanInstall);
        CloseWindowCommand = new RelayCommand(CloseWindow);
        ClearLogCommand = new RelayCommand(ClearLog, () => !IsBusy && _logBuilder.Length > 0);
        AddLogMessage("Margin Master Installer Application Started.");

        // The initial scan runs on a thread-pool thread so the constructor returns before the file
        // system and web lookups finish.
        Task.Run(async () => await RefreshDataAsync());
    }

    private async Task InstallVersionFromWeb(string parameter)
    {
        IsBusy = true;

        // Only the first letter is checked, case-insensitively: 'Beta' or 'b' installs beta,
        // 'General' installs general, and anything else installs nothing but still refreshes.
        if (parameter.StartsWith("B", StringComparison.OrdinalIgnoreCase))
        {
            AddLogMessage("Install BETA version...");
            await InstallVersionAsync(true);
        }
        else if (parameter.StartsWith("G", StringComparison.OrdinalIgnoreCase))
        {
            AddLogMessage("Install General Release version...");
            await InstallVersionAsync(false);
        }

        await RefreshDataAsync();

        IsBusy = false;
    }

    private bool CanInstall(string parameter)
    {

        if (IsBusy)
        {
            return false;
        }
        // Installing is blocked while the found version equals or is above the general release.
        if (IsBetaVersionInstalled || IsGeneralVersionInstalled)
        {
            return false;
        }

        if (parameter == "General")
        {
            // 'unknown' is what RefreshDataAsync stores when the version lookup returns nothing.
            return !string.IsNullOrEmpty(GeneralVersion) && GeneralVersion != "unknown";
        }
        else if (parameter == "Beta")
        {
            return !string.IsNullOrEmpty(BETAVersion) && BETAVersion != "unknown";
        }

        return false;
    }

    private string GetInstallerFileName(bool beta)
    {
        if (beta)
        {
            // E.g. beta version 3.2.0 yields 'MM3Setup_3.2.0BETA.exe'; general 3.1.0 yields
            // 'MM3Setup_3.1.0.exe'.
            return "MM3Setup_" + BETAVersion + "BETA.exe";
        }

        return "MM3Setup_" + GeneralVersion + ".exe";
    }

    #endregion CommandButtons

    #region Helpers

    /// <summary>
    /// Parent folder under the 32-bit Program Files directory in which both the scan and uninstall
    /// look for subfolders whose names start with 'Margin'.
    /// </summary>
    string ProgramFilesLorraBexFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"LorraBex");

    private async Task UninstallLocalVersionAsync()
    {
        IsBusy = true;
        Progress = 0;
        AddLogMessage("Starting uninstallation...");
        var parameters = new Dictionary<string, string> { { "ApplicationName", "Margin Master" } };
        // The dictionary becomes an -ApplicationName argument on the powershell.exe command line;
        // if the script fails, ExecuteScriptAsync returns a new UninstallResult whose Success is
        // false, so no folders are deleted.
        var uninstallResult = await ExecuteScriptAsync<UninstallResult>(ScriptType.Uninstall, parameters);

        if (uninstallResult.Success)
        {
            // Uses the same prefix filter as RefreshDataAsync, so the folders deleted are the ones
            // the scan reported.
            var foldersToDelete = Directory.GetDirectories(ProgramFilesLorraBexFolder).Where(x => Path.GetFileName(x).StartsWith("Margin"));
            if (foldersToDelete.Any())
            {
                foreach(var folder in foldersToDelete)
                {
                    await FolderOperations.DeleteFolderAsync(folder, AddLogMessage);
                }
            }
        }

        IsBusy = false;
        await RefreshDataAsync(); // Refresh data after uninstall
    }
    private async Task<bool> InstallVersionAsync(bool isBeta)
    {
        IsBusy = true;
        Progress = 0;
        AddLogMessage("Starting installation...");
        var installerFileName = GetInstallerFileName(isBeta);
        var installerURL = @"https://lorrabex.blob.core.windows.net/marginmasterdownloads/" + installerFileName;

        bool installSuccess = false;
        AddLogMessage("Installing " + installerFileName);
        // An existing file in Downloads is reused only if the user confirms; otherwise the
        // installer is downloaded to that same path.
        if (await ReuseLocalInstallerFile(installerFileName))
        {
            installSuccess = await RunLocalInstallerAsync(installerFileName);
            IsBusy = false;
        }
        else
        {
            // A null result is treated as a failed download, leaving installSuccess false.
            string downloadedFile = await Web.DownloadFileAsync(installerURL, GetLocalInstallerFile(installerFileName), AddLogMessage, DownloadProgress);
            if (downloadedFile is not null)
            {
                // RunLocalInstallerAsync passes this through GetLocalInstallerFile again;
                // Path.Combine returns a rooted second argument unchanged, so a full path still
                // resolves correctly.
                installSuccess = await RunLocalInstallerAsync(downloadedFile);
            }
        }
        await RefreshDataAsync(); // Refresh data after installation
        AddLogMessage("Installation " + (installSuccess ? "Successful" : "Failed"));
        return installSuccess;
    }
    private void DownloadProgress(double progress)
    {
        // Expects a fraction: 0.473 becomes 47 after truncation, shown as '47% Complete'.
        Progress = (int)(progress * 100);
        ProgressMessage = $"Downloading Installer - {Progress}% Complete";
    }

    // Define the event that signals the view to close
    public event EventHandler CloseWindowRequested;

    // Method to trigger the event
    private void CloseWindow()
    {
        CloseWindowRequested?.Invoke(this, EventArgs.Empty);
    }

    private async Task<bool> RunLocalInstallerAsync(string fileName)
    {
        AddLogMessage("Running local installer: " + fileName);
        var installerPath = GetLocalInstallerFile(fileName);
        try
        {
            using (var installerProcess = new Process())
            {
                installerProcess.StartInfo.FileName = installerPath;
                installerProcess.StartInfo.UseShellExecute = true;
                installerProcess.StartInfo.Verb = "runas"; // Run as admin
                // Declining the elevation prompt makes Start throw, which the catch logs and turns
                // into a false result.
                installerProcess.Start();
                AddLogMessage("Waiting for installer to complete...");

                // WaitForExit blocks, so it runs on a pool thread to keep the UI responsive while
                // the installer runs.
                await Task.Run(() => installerProcess.WaitForExit());
                if (installerProcess.ExitCode == 0)
                {
                    AddLogMessage("Local installation successfully.");
                    return true;
                }
                else
                {
                    AddLogMessage($"Local installation failed with exit code: {installerProcess.ExitCode}");
                }
            }
        }
        catch (Exception ex)
        {
            AddLogMessage("Error running local installer: " + ex.Message);
        }
        return false;
    }

    // Helper functions
    public async Task<bool> ReuseLocalInstallerFile(string fileName)
    {
        // The prompt appears only when the file exists, because && short-circuits.
        return File.Exists(GetLocalInstallerFile(fileName))
           && PromptUser("A file named '" + fileName + "' already exists in your Downloads folder. Would you like to use this file?", "File Found Locally");
    }

    private static string GetLocalInstallerFile(string fileName)
    {
        var primaryOutdir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        return Path.Combine(primaryOutdir, fileName);
    }

    /// <summary>
    /// Blocks on a modal Yes/No box and records the user's choice in the log.
    /// </summary>
    private bool PromptUser(string message, string caption = "Confirm Action")
    {
        bool result = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        AddLogMessage("User prompt: " + message + " - User chose: " + (result ? "Yes" : "No"));
        return result;
    }

    /// <summary>
    /// Runs the embedded script off the UI thread, replays its LogMessages into the log and reports
    /// the typed result. A failure inside the try, such as a non-zero script exit, is logged and
    /// yields a fresh T; Progress is set to 100 either way.
    /// </summary>
    private async Task<T> ExecuteScriptAsync<T>(ScriptType scriptType, Dictionary<string, string> parameters) where T : IScriptResult, new()
    {
        var script = GetEmbeddedPowerShellScript(scriptType);

        try
        {
            var result = await Task.Run(() => PowerShellScriptRunner.ExecuteScript<T>(script, parameters));
            foreach (var logMessage in result.LogMessages)
            {
                AddLogMessage(logMessage);
            }
            AddLogMessage("Operation completed successfully.");
            HandleScriptResult(result);
            return result;
        }
        catch (Exception ex)
        {
            AddLogMessage($"Operation failed: {ex.Message}");
        }
        finally
        {
            Progress = 100; // Mark progress as complete
        }
        return new T(); // Return default result if operation fails
    }

    private void HandleScriptResult<T>(T result)
    {
        if (result != null)
        {
            if (result is UninstallResult uninstallResult)
            {
                AddLogMessage($"Uninstallation completed. Success: {uninstallResult.Success}");
            }
            else if (result is InstallResult installResult)
            {
                AddLogMessage($"Installation completed. Version installed: {installResult.InstalledVersion}");
            }
            else if (result is UpdateResult updateResult)
            {
                AddLogMessage($"Update completed. New version: {updateResult.NewVersion}");
            }
        }
    }

    private string GetEmbeddedPowerShellScript(ScriptType scriptType)
    {
        var assembly = Assembly.GetExecutingAssembly();
        // The enum value's name forms the resource name, e.g. ScriptType.Uninstall gives
        // 'MMInstaller.PowershellScripts.Uninstall.ps1'.
        var resourceName = $"MMInstaller.PowershellScripts.{scriptType}.ps1";
        using (var stream = assembly.GetManifestResourceStream(resourceName))
        {
            if (stream == null)
            {
                throw new InvalidOperationException($"Resource {resourceName} not found.");
            }
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    private void ClearLog()
    {
        _logBuilder.Clear();
        AddLogMessage("Log Cleared");
    }

    private void AddLogMessage(string message)
    {
        // The status text shows the latest log message until something else, such as
        // DownloadProgress, sets it.
        ProgressMessage = message;
        _logBuilder.AppendLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}");
        OnPropertyChanged(nameof(Log));
    }

    #endregion Helpers

    #region OnPropertyChange

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        // A change to any input of CanInstall requeries the commands; InvalidateRequerySuggested
        // is global, so every async command is re-evaluated.
        if (propertyName == nameof(IsBusy)
            || propertyName == nameof(GeneralVersion)
            || propertyName == nameof(BETAVersion)
            || propertyName == nameof(MMFilesFound)
            || propertyName == nameof(MMVersionFound))
        {
            (InstallCommand as AsyncRelayCommand<string>)?.RaiseCanExecuteChanged();
        }
    }

    #endregion OnPropertyChange

    #region Data Load

    private async Task RefreshDataAsync()
    {
        IsBusy = true;
        Progress = 0;
        AddLogMessage("Looking for Margin Master Installation");
        // A missing parent folder yields an empty sequence instead of letting GetDirectories
        // throw.
        var mmFolders = Directory.Exists(ProgramFilesLorraBexFolder)
            ? Directory.GetDirectories(ProgramFilesLorraBexFolder).Where(x => Path.GetFileName(x).StartsWith("Margin"))
            : Enumerable.Empty<string>();
        // Each matching folder with files sets the found flag and overwrites MMVersionFound, so
        // with several folders the last one scanned wins.
        if (mmFolders.Any())
        {
            AddLogMessage("Margin Master Installation found.");
            foreach (var folder in mmFolders)
            {
                var appFiles = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories).ToList();
                if (appFiles is not null && appFiles.Count > 0)
                {
                    AddLogMessage("Found Margin Master Application Files in " + folder);
                    MMFilesFound = true;
                    // Takes the first .exe in enumeration order whose name starts with the given
                    // prefix, searching all subfolders.
                    var mmExe = appFiles.FirstOrDefault(x => Path.GetExtension(x).Equals(".exe", StringComparison.OrdinalIgnoreCase) && Path.GetFileName(x).StartsWith("MarginMaster", StringComparison.OrdinalIgnoreCase));
                    if (mmExe is not null)
                    {
                        var version = FileVersionInfo.GetVersionInfo(mmExe);
                        AddLogMessage("    Margin Master Version: " + version.FileVersion);
                        // A null FileVersion, e.g. from an exe without a version resource, is
                        // stored as 'unknown'.
                        MMVersionFound = version?.FileVersion ?? "unknown";
                    }
                    else
                    {
                        MMVersionFound = "Margin Master Files Found";
                        AddLogMessage("Margin Master Executable not found.");
                    }
                }
            }
        }
        else
        {
            MMFilesFound = false;
            MMVersionFound = string.Empty;
            AddLogMessage("Margin Master Installation not found.");
        }
           
        await Task.Delay(100);
        var versionInfo = await Web.GetLatestApplicationVersionInfoAsync();
        // A null response or missing entry stores 'unknown', which CanInstall treats as not
        // installable and VersionComparer cannot parse.
        GeneralVersion = versionInfo?.ApplicationVersion?.Version ?? "unknown";
        BETAVersion = versionInfo?.ApplicationVersionBETA?.Version ?? "unknown";
        // These are raised even if the values did not change, so VersionInstalled and the install
        // command are re-evaluated after the version strings update.
        OnPropertyChanged(nameof(VersionInstalled));
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(MMFilesFound));
        OnPropertyChanged(nameof(MMVersionFound));
        OnPropertyChanged(nameof(CanInstall));

        IsBusy = false;
    }

    #endregion Data Load
}
