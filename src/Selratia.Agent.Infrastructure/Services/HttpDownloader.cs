using System.ComponentModel;
using System.Text.Json;
using Selratia.Agent.Application.Common;
using Selratia.Agent.Application.Common.Interfaces;
using Downloader;

namespace Selratia.Agent.Infrastructure.Services;

public class HttpDownloader: IDownloader
{
    Exception _exception;


    public async Task Download(string sourceUrl, string destFileName, RetryPolicy retryPolicy, CancellationToken cancellationToken = default)
    {

        // Retry count and per-attempt timeout both come from the retry policy, so a zero delay
        // gives a zero timeout.
        var config = new DownloadConfiguration()
        {
            MaxTryAgainOnFailover = retryPolicy.MaxAttempts,
            Timeout = (int)retryPolicy.Delay.TotalMilliseconds
        };

        
        using (var downloadService = new DownloadService(config))
        {
             downloadService.DownloadFileCompleted += OnDownloadFileCompleted;
             downloadService.DownloadStarted += OnDownloadStarted;

            var file =new FileInfo(destFileName);
            // Progress is kept beside the destination file, under its name with ".DownloadPackage"
            // added, so each download has its own progress file.
            var packageFile = new FileInfo(Path.Combine(file.DirectoryName, file.Name + ".DownloadPackage"));
            // Resume only when both the partial file and its saved progress exist; otherwise start
            // a fresh download to the destination.
            if(file.Exists && packageFile.Exists)
            {
                await using( var packageStream = packageFile.OpenRead())
                {
                    downloadService.Package = await JsonSerializer.DeserializeAsync<Downloader.DownloadPackage>(packageStream, cancellationToken: cancellationToken);
                }
                await downloadService.DownloadFileTaskAsync(downloadService.Package, sourceUrl, cancellationToken);
            }
            else
            {
                await downloadService.DownloadFileTaskAsync(sourceUrl, destFileName, cancellationToken);
            }
            
            // Progress is saved only when the server supports range requests and some bytes
            // arrived, since otherwise a resume could not continue from it.
            if(downloadService.IsCancelled && downloadService.Package.IsSupportDownloadInRange && downloadService.Package.ReceivedBytesSize > 0)
            {
                // The token is already cancelled here, so the progress is written without it.
                await using(var packageStream = File.Create(packageFile.FullName))
                {
                    await JsonSerializer.SerializeAsync(packageStream, downloadService.Package);
                }
            }

            if (downloadService.Status == DownloadStatus.Completed)
            {
                packageFile.Delete();
            }
            else
            {
                // The error comes from the completion handler; any status other than Completed is
                // rethrown here, and a cancelled download, which has no error, throws as cancelled.
                throw _exception ?? new OperationCanceledException(cancellationToken);
            }
        }
    }

    public event EventHandler<Selratia.Agent.Application.Common.Interfaces.DownloadStartedEventArgs> DownloadStarted;


    private void OnDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
        _exception = e.Error; 
    }

    /// <summary>
    /// Re-raises the library event as the application's own event type with file name and total
    /// size.
    /// </summary>
    private void OnDownloadStarted(object sender, Downloader.DownloadStartedEventArgs e)
    {
        DownloadStarted?.Invoke(sender, new Selratia.Agent.Application.Common.Interfaces.DownloadStartedEventArgs(e.FileName, e.TotalBytesToReceive));
    }

    
}
