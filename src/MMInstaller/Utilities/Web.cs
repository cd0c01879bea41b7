/*
 * Fetches the published version info as JSON and downloads files over one shared HttpClient,
 * streaming each file to disk with progress reports. Neither method lets an exception escape. A
 * failed version lookup returns null. A failed download is logged, any partial file is removed,
 * and null is returned. VersionInfoUrl is settable, so the source can be redirected.
 */
using System;
using System.IO;
using System.Net.Http;
using MMInstaller.Models;
using Newtonsoft.Json;

namespace MMInstaller.Utilities;

public static class Web
{
    /// <summary>
    /// One client is shared by every call, so connections are reused instead of opening a new
    /// client per request.
    /// </summary>
    private static readonly HttpClient client = new HttpClient();

    public static string VersionInfoUrl { get; set; } = "https://lorrabex.blob.core.windows.net/marginmasterdownloads/versioninfo.json";

    public static async Task<ApplicationVersionInfo?> GetLatestApplicationVersionInfoAsync()
    {
        try
        {
            var json = await client.GetStringAsync(VersionInfoUrl);
            return JsonConvert.DeserializeObject<ApplicationVersionInfo>(json);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static async Task<string?> DownloadFileAsync(string url, string destinationPath, Action<string> log, Action<double> progress)
    {
        log("Downloading " + url);
        try
        {
            // With ResponseHeadersRead the call returns once the headers arrive, so the body is
            // streamed in chunks rather than buffered whole in memory.
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                // A non-success status such as 404 throws here. The catch below logs its message,
                // which includes the code.
                response.EnsureSuccessStatusCode();
                var totalBytes = response.Content.Headers.ContentLength;
                using (var source = await response.Content.ReadAsStreamAsync())
                using (var destination = File.Create(destinationPath))
                {
                    var buffer = new byte[81920];
                    long received = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer)) > 0)
                    {
                        await destination.WriteAsync(buffer.AsMemory(0, read));
                        received += read;
                        // Content-Length may be missing (null) or zero, and then no progress is
                        // reported. For example, 81920 of 300000 bytes reports about 0.273.
                        if (totalBytes > 0)
                        {
                            progress((double)received / totalBytes.Value);
                        }
                    }
                }
            }
            log("Downloaded " + destinationPath);
            return destinationPath;
        }
        catch (Exception ex)
        {
            log("Download failed: " + ex.Message);
            // Removes a partly written file, so a failed download leaves nothing at the
            // destination.
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }
            return null;
        }
    }
}
