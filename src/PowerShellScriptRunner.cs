/*
 * Runs script text in a separate powershell.exe process and maps its output onto a new T. The
 * script is written to a randomly named temp .ps1 file, run with each dictionary entry passed as a
 * -Name value pair, and deleted afterwards. Standard output and error are collected
 * asynchronously. A non-zero exit code throws with the collected error text; otherwise ParseOutput
 * matches 'Key: value' lines to T's property names.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;


public class PowerShellScriptRunner
{
    public static T ExecuteScript<T>(string script, Dictionary<string, string> parameters = null) where T : new()
    {
        string tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ps1");
        try
        {
            StringBuilder output = new StringBuilder();
            StringBuilder error = new StringBuilder();

            // Create a temporary file for the script
            File.WriteAllText(tempFilePath, script);

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // Bypass lets the temp script run regardless of the machine's execution policy;
            // ArgumentList quotes each item, so paths with spaces arrive intact.
            psi.ArgumentList.Add("-ExecutionPolicy");
            psi.ArgumentList.Add("Bypass");
            psi.ArgumentList.Add("-File");
            psi.ArgumentList.Add(tempFilePath);

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    // E.g. the entry {Name: "A B"} becomes the two arguments -Name and "A B".
                    psi.ArgumentList.Add($"-{param.Key}");
                    psi.ArgumentList.Add(param.Value ?? string.Empty);
                }
            }

            using (Process process = new Process { StartInfo = psi })
            {
                process.Start();
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        output.AppendLine(e.Data);
                        Console.WriteLine(e.Data);
                    }
                };
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null)
                    {
                        error.AppendLine(e.Data);
                        Console.WriteLine($"Error: {e.Data}");
                    }
                };

                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                
                Console.WriteLine("PowerShell is waiting for Completion");
                // With no timeout, WaitForExit also waits for the redirected streams to reach
                // their end, so output and error are complete before the exit code is checked.
                process.WaitForExit();
                Console.WriteLine($"PowerShell script exited with code: {process.ExitCode}");

                if (process.ExitCode != 0)
                {
                    throw new Exception($"PowerShell script failed with exit code {process.ExitCode}. Error: {error}");
                }
            }

            return ParseOutput<T>(output.ToString());
        }
        finally
        {
            // Clean up the temporary file
            File.Delete(tempFilePath);
        }
    }

    private static T ParseOutput<T>(string output) where T : new()
    {
        T result = new T();
        var properties = typeof(T).GetProperties();

        foreach (var line in output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
        {
            // The lazy first group splits at the first colon: 'Installed Version: 1.2.3' gives key
            // 'Installed Version' and value '1.2.3', and removing spaces matches InstalledVersion.
            var match = Regex.Match(line, @"^(.*?):\s*(.*)$");
            if (match.Success)
            {
                string key = match.Groups[1].Value.Trim();
                string value = match.Groups[2].Value.Trim();

                PropertyInfo property = Array.Find(properties, p => p.Name.Replace(" ", "") == key.Replace(" ", ""));
                if (property != null)
                {
                    // ChangeType converts the text to the property's type, e.g. 'True' to bool; a
                    // value it cannot convert throws out of ExecuteScript.
                    property.SetValue(result, Convert.ChangeType(value, property.PropertyType));
                }
            }
        }

        return result;
    }
}
