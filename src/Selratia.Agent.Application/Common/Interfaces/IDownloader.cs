/*
 * Declares a downloader that copies a source URL to a destination file under a caller-supplied
 * Polly retry policy and raises a start event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Polly;
using Polly.Retry;

namespace Selratia.Agent.Application.Common.Interfaces;

public interface IDownloader
{
	event EventHandler<DownloadStartedEventArgs> DownloadStarted;
	Task Download(string sourceUrl, string destFileName, RetryPolicy retryPolicy, CancellationToken cancellationToken = default);
}
