// Stand-in for the Downloader package (not served by NuGet): DownloadService as HttpDownloader calls it.
using System.ComponentModel;
using System.Net;
using System.Net.Http.Headers;

namespace Downloader
{
    /// <summary>
    /// Only two settings exist here; the Downloader package's configuration also sets chunk count,
    /// parallel download, buffer size and request options.
    /// </summary>
    public class DownloadConfiguration
    {
        /// <summary>
        /// How many times a failed attempt is tried again, resuming where it stopped when it can.
        /// </summary>
        public int MaxTryAgainOnFailover { get; set; }

        /// <summary>
        /// Milliseconds one read may wait; 0 waits as long as it takes.
        /// </summary>
        public int Timeout { get; set; }
    }

    /// <summary>
    /// What is known of one download; saved as JSON to resume it later.
    /// </summary>
    public class DownloadPackage
    {
        public string Address { get; set; }
        public string FileName { get; set; }
        public long TotalFileSize { get; set; }
        public long ReceivedBytesSize { get; set; }
        public bool IsSupportDownloadInRange { get; set; }
    }

    /// <summary>
    /// Four states here; the Downloader package's DownloadStatus also has None, Created and Paused.
    /// </summary>
    public enum DownloadStatus
    {
        Running,
        Stopped,
        Completed,
        Failed
    }

    public class DownloadStartedEventArgs(string fileName, long totalBytesToReceive) : EventArgs
    {
        public string FileName { get; } = fileName;
        public long TotalBytesToReceive { get; } = totalBytesToReceive;
    }

    /// <summary>
    /// Downloads one file over HTTP. Failures and cancellation are not thrown: they end in Status and
    /// in the DownloadFileCompleted event.
    /// </summary>
    public class DownloadService(DownloadConfiguration configuration) : IDisposable
    {
        private readonly HttpClient _client = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Only start and completion are raised; the Downloader package also reports progress
        /// through DownloadProgressChanged, which this stub lacks.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;
        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;

        public DownloadPackage Package { get; set; }
        public DownloadStatus Status { get; private set; }
        public bool IsCancelled { get; private set; }

        public Task DownloadFileTaskAsync(string address, string fileName, CancellationToken cancellationToken = default)
        {
            Package = new DownloadPackage { Address = address, FileName = fileName };
            return Download(cancellationToken);
        }

        public Task DownloadFileTaskAsync(DownloadPackage package, string address, CancellationToken cancellationToken = default)
        {
            Package = package;
            Package.Address = address;
            return Download(cancellationToken);
        }

        /// <summary>
        /// Each attempt reads the whole file through one GET stream, whereas the Downloader package
        /// can split it into chunks fetched in parallel.
        /// </summary>
        private async Task Download(CancellationToken cancellationToken)
        {
            Status = DownloadStatus.Running;
            Exception error = null;
            for (var attempt = 0; attempt <= configuration.MaxTryAgainOnFailover; attempt++)
            {
                try
                {
                    await Attempt(cancellationToken);
                    Status = DownloadStatus.Completed;
                    DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, Package));
                    return;
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    IsCancelled = true;
                    Status = DownloadStatus.Stopped;
                    DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, true, Package));
                    return;
                }
                catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException)
                {
                    error = ex;
                }
            }
            Status = DownloadStatus.Failed;
            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, Package));
        }

        private async Task Attempt(CancellationToken cancellationToken)
        {
            var resume = Package.IsSupportDownloadInRange && Package.ReceivedBytesSize > 0 && File.Exists(Package.FileName);
            using var request = new HttpRequestMessage(HttpMethod.Get, Package.Address);
            if (resume)
            {
                request.Headers.Range = new RangeHeaderValue(Package.ReceivedBytesSize, null);
            }
            using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            resume &= response.StatusCode == HttpStatusCode.PartialContent;
            if (!resume)
            {
                Package.ReceivedBytesSize = 0;
                Package.TotalFileSize = response.Content.Headers.ContentLength ?? -1;
                Package.IsSupportDownloadInRange = response.Headers.AcceptRanges.Contains("bytes");
                DownloadStarted?.Invoke(this, new DownloadStartedEventArgs(Package.FileName, Package.TotalFileSize));
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Package.FileName))!);
            await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
            await using var target = new FileStream(Package.FileName, resume ? FileMode.Append : FileMode.Create, FileAccess.Write);
            var buffer = new byte[81920];
            while (true)
            {
                using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                if (configuration.Timeout > 0)
                {
                    readTimeout.CancelAfter(configuration.Timeout);
                }
                var read = await source.ReadAsync(buffer, readTimeout.Token);
                if (read == 0)
                {
                    break;
                }
                await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                Package.ReceivedBytesSize += read;
            }
        }

        public void Dispose() => _client.Dispose();
    }
}
