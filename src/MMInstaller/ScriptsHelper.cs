/*
 * Reads every embedded .ps1 resource under the assembly's PowershellScripts namespace into a
 * static dictionary holding each script's text. The dictionary is built on the first call and the
 * same instance is returned afterwards. Each call that builds it also writes all resource names to
 * the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MMInstaller;

internal class ScriptsHelper
{
    private static Dictionary<string, string> scripts;

    public static Dictionary<string, string> GetEmbeddedPowerShellScripts()
    {
        if (scripts != null) //Only load Once
        {
            return scripts;
        }

        scripts = new Dictionary<string, string>();
        var assembly = Assembly.GetExecutingAssembly();
        var resourceNames = assembly.GetManifestResourceNames();

        Console.WriteLine("All embedded resources:");
        foreach (var name in resourceNames)
        {
            Console.WriteLine("- " + name);
        }
        var prefix = assembly.GetName().Name + ".PowershellScripts.";

        foreach (var resourceName in resourceNames)
        {
            if (resourceName.StartsWith(prefix) && resourceName.EndsWith(".ps1"))
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    // Resource names contain no slashes, so Path.GetFileName returns the whole
                    // name, e.g. the key is 'X.PowershellScripts.Uninstall.ps1', not
                    // 'Uninstall.ps1'.
                    string key = Path.GetFileName(resourceName);
                    scripts[key] = reader.ReadToEnd();
                }
            }
        }
        return scripts;
    }
}
