/*
 * Tests DeleteFolderAsync on random temp folders. A folder with a nested file must disappear and
 * be logged by path. A path that was never created must produce a logged failure instead of an
 * exception.
 */
using MMInstaller.Helpers;
using Xunit;

namespace MMInstaller.Tests;

public class FolderOperationsTests
{
    [Fact]
    public async Task DeleteFolderAsync_RemovesTheFolderWithAllItHolds()
    {
        var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "bin"));
        File.WriteAllText(Path.Combine(folder, "bin", "MarginMaster.exe"), "x");
        var log = new List<string>();

        await FolderOperations.DeleteFolderAsync(folder, log.Add);

        Assert.False(Directory.Exists(folder));
        Assert.Contains(log, line => line.Contains(folder));
    }

    [Fact]
    public async Task DeleteFolderAsync_LogsAFailureInsteadOfThrowing()
    {
        // The path is only built, never created, so the delete has to fail.
        var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var log = new List<string>();

        await FolderOperations.DeleteFolderAsync(folder, log.Add);

        Assert.Contains(log, line => line.StartsWith("Failed") && line.Contains(folder));
    }
}
