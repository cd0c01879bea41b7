# Uninstalls the application whose DisplayName starts with ApplicationName.
# Prints "Success: True" or "Success: False" for PowerShellScriptRunner to read into an UninstallResult.
param([string]$ApplicationName)

$uninstallKeys = @(
    "HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\*",
    "HKLM:\SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\*"
)

$app = Get-ItemProperty -Path $uninstallKeys -ErrorAction SilentlyContinue |
    Where-Object { $_.DisplayName -and $_.DisplayName.StartsWith($ApplicationName) } |
    Select-Object -First 1

if (-not $app) {
    Write-Output "No installed program found named $ApplicationName"
    Write-Output "Success: False"
    exit 0
}

Write-Output "Uninstalling $($app.DisplayName) $($app.DisplayVersion)"
if ($app.UninstallString -match '\{[0-9A-Fa-f\-]+\}') {
    $process = Start-Process -FilePath "msiexec.exe" -ArgumentList "/x", $Matches[0], "/qn", "/norestart" -Wait -PassThru
}
else {
    $command = if ($app.QuietUninstallString) { $app.QuietUninstallString } else { $app.UninstallString }
    $process = Start-Process -FilePath "cmd.exe" -ArgumentList "/c `"$command`"" -Wait -PassThru
}

Write-Output "Uninstaller exited with code $($process.ExitCode)"
Write-Output "Success: $($process.ExitCode -eq 0)"
exit 0
