using System;
using System.Linq;

/// <summary>
/// Versions are dot-separated integers. Any unparsable segment makes both methods return false.
/// </summary>
public class VersionComparer
{
    /// <summary>
    /// True only when newVersion is strictly greater, compared numerically. "3.2" to "3.2.1" is
    /// true; "3.10" to "3.9" is false.
    /// </summary>
    public static bool IsUpdateRequired(string currentVersion, string newVersion)
    {
        if (string.IsNullOrWhiteSpace(currentVersion) || string.IsNullOrWhiteSpace(newVersion))
        {
            return false; // Can't compare invalid versions
        }

        // Check if versions are the same
        if (AreVersionsEqual(currentVersion, newVersion))
        {
            return false; // No update required if versions are equal
        }

        // Parse and compare versions if they're different
        var current = ParseVersion(currentVersion);
        var @new = ParseVersion(newVersion);
        if (current.Length == 0 || @new.Length == 0)
        {
            return false; // Can't compare invalid versions
        }

        for (int i = 0; i < Math.Min(current.Length, @new.Length); i++)
        {
            if (@new[i] > current[i])
            {
                return true; // New version is greater
            }
            if (@new[i] < current[i])
            {
                return false; // New version is lower
            }
        }

        return @new.Skip(current.Length).Any(segment => segment > 0); // A further non-zero segment in the new version means it's newer
    }

    public static bool AreVersionsEqual(string version1, string version2)
    {
        if (string.IsNullOrWhiteSpace(version1) || string.IsNullOrWhiteSpace(version2))
        {
            return false;
        }

        var v1 = ParseVersion(version1);
        var v2 = ParseVersion(version2);

        if (v1.Length == 0 || v2.Length == 0)
        {
            return false;
        }

        // Missing segments count as 0, so "3.2" equals "3.2.0".
        for (int i = 0; i < Math.Max(v1.Length, v2.Length); i++)
        {
            if (v1.ElementAtOrDefault(i) != v2.ElementAtOrDefault(i))
            {
                return false;
            }
        }

        return true;
    }

    private static int[] ParseVersion(string version)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return new int[] { };
            }
            // Inputs such as "3.2-beta" or "3..2" fail int.Parse and return an empty array.
            return Array.ConvertAll(version.Split('.'), int.Parse);
        }
        catch (Exception)
        {
            return new int[] { };
        }
    }
}
