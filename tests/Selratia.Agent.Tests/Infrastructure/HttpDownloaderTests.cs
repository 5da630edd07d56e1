/*
 * Checks that a download cancelled in the middle of the transfer leaves a progress file beside its
 * target. A local server sends the first 64 KiB of a 128 KiB response and then waits on a
 * TaskCompletionSource, so the download can never finish by itself.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Infrastructure.Services;

namespace Selratia.Agent.Tests.Infrastructure;

public class HttpDownloaderTests
{
    [Fact]
    public async Task ACancelledDownloadSavesItsProgressBesideTheFile()
    {
        var release = new TaskCompletionSource();
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        await using var server = builder.Build();
        var half = new byte[64 * 1024];
        // Sends half of the file and holds the rest until the test ends.
        server.MapGet("/1.zip", async (HttpContext context) =>
        {
            // Accepting byte ranges and announcing the full length of 2 × 64 KiB makes the
            // response look resumable and larger than what is actually sent.
            context.Response.Headers.AcceptRanges = "bytes";
            context.Response.ContentLength = 2 * half.Length;
            await context.Response.Body.WriteAsync(half);
            await context.Response.Body.FlushAsync();
            await release.Task;
        });
        await server.StartAsync();
        var file = Path.Combine(TestHost.NewFolder(), "1.zip");
        using var cancellation = new CancellationTokenSource();

        var download = new HttpDownloader().Download(server.Urls.First() + "/1.zip", file, new RetryPolicy(), cancellation.Token);
        var deadline = DateTime.UtcNow.AddSeconds(30);
        // Polls every 20 ms until at least 32 KiB is on disk, so the cancellation falls inside the
        // transfer; it gives up after 30 seconds.
        while (!File.Exists(file) || new FileInfo(file).Length < half.Length / 2)
        {
            Assert.True(DateTime.UtcNow < deadline, "no bytes arrived");
            await Task.Delay(20);
        }
        cancellation.Cancel();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => download);
        release.SetResult();
        // The progress is kept in a JSON file named after the target with .DownloadPackage
        // appended.
        using var progress = JsonDocument.Parse(await File.ReadAllTextAsync(file + ".DownloadPackage"));
        Assert.True(progress.RootElement.GetProperty("ReceivedBytesSize").GetInt64() > 0);
    }
}
