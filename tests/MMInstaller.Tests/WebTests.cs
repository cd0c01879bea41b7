/*
 * Tests Web against a local HttpListener on a free loopback port, so no real storage is contacted.
 * Serve runs a background loop that passes each request's response to a handler and then closes
 * it. Tests point VersionInfoUrl or a download URL at that server and check JSON parsing, the
 * streamed bytes, progress that never decreases and ends at 1.0, and cleanup after a 404.
 */
using System.Net;
using System.Net.Sockets;
using MMInstaller.Utilities;
using Xunit;

namespace MMInstaller.Tests;

public class WebTests
{
    // Serves each request on 127.0.0.1 with the given handler, in place of the download storage.
    private static string Serve(Action<HttpListenerResponse> handle)
    {
        var baseUrl = $"http://127.0.0.1:{FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(baseUrl);
        listener.Start();
        // The loop is not awaited. It serves requests one at a time for as long as the listener is
        // listening.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                handle(context.Response);
                // Closing the response completes it and sends it to the client.
                context.Response.Close();
            }
        });
        return baseUrl;
    }

    private static int FreePort()
    {
        // Binding to port 0 lets the OS choose a free port, which is read back and released for
        // HttpListener to take.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public async Task GetLatestApplicationVersionInfoAsync_ReadsGeneralAndBetaVersions()
    {
        var json = "{\"ApplicationVersion\":{\"Version\":\"3.1.0\",\"GeneralRelease\":true},\"ApplicationVersionBETA\":{\"Version\":\"3.2.0\"}}";
        Web.VersionInfoUrl = Serve(response =>
        {
            var body = System.Text.Encoding.UTF8.GetBytes(json);
            response.OutputStream.Write(body);
        }) + "versioninfo.json";

        var info = await Web.GetLatestApplicationVersionInfoAsync();

        Assert.Equal("3.1.0", info?.ApplicationVersion.Version);
        Assert.Equal("3.2.0", info?.ApplicationVersionBETA.Version);

        // A new free port with nothing listening makes the request fail, so null is expected.
        Web.VersionInfoUrl = $"http://127.0.0.1:{FreePort()}/versioninfo.json";
        Assert.Null(await Web.GetLatestApplicationVersionInfoAsync());
    }

    [Fact]
    public async Task DownloadFileAsync_WritesTheFileAndReportsProgress()
    {
        var content = new byte[300_000];
        // A fixed seed makes the payload repeatable. At 300,000 bytes it needs at least four
        // 81,920-byte reads, giving several progress reports.
        new Random(7).NextBytes(content);
        var url = Serve(response =>
        {
            // Setting Content-Length lets DownloadFileAsync compute fractions; without it no
            // progress would be reported.
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content);
        }) + "MM3Setup_3.1.0.exe";
        var destination = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var progress = new List<double>();

        var result = await Web.DownloadFileAsync(url, destination, _ => { }, progress.Add);

        Assert.Equal(destination, result);
        Assert.Equal(content, File.ReadAllBytes(destination));
        Assert.Equal(1.0, progress[^1]);
        Assert.Equal(progress.OrderBy(p => p), progress);
        File.Delete(destination);
    }

    [Fact]
    public async Task DownloadFileAsync_ReturnsNullAndLeavesNoFile_OnNotFound()
    {
        // Only the status is set. The test expects "404" in the log and no file at the
        // destination.
        var url = Serve(response => response.StatusCode = 404) + "MM3Setup_0.0.0.exe";
        var destination = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var log = new List<string>();

        var result = await Web.DownloadFileAsync(url, destination, log.Add, _ => { });

        Assert.Null(result);
        Assert.False(File.Exists(destination));
        Assert.Contains(log, line => line.Contains("404"));
    }
}
