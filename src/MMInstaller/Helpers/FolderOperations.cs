/*
 * Deletes a folder tree on a background thread and reports success or the failure message through
 * the caller's log callback instead of throwing.
 */
using System;
using System.IO;

namespace MMInstaller.Helpers;

public static class FolderOperations
{
    public static async Task DeleteFolderAsync(string folderPath, Action<string> log)
    {
        try
        {
            // Recursive delete. A folder that does not exist throws here and is logged as a
            // failure.
            await Task.Run(() => Directory.Delete(folderPath, true));
            log("Deleted folder: " + folderPath);
        }
        catch (Exception ex)
        {
            log("Failed to delete folder " + folderPath + ": " + ex.Message);
        }
    }
}
