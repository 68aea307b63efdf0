// Stand-in for the Downloader package, which no registry here serves. It fetches the file in one HTTP
// stream: ChunkCount, ParallelDownload, ParallelCount, RangeDownload and MinimumSizeOfChunking are
// accepted but not used.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader
{
    public class DownloadConfiguration
    {
        public int BufferBlockSize { get; set; } = 8000;
        public int ChunkCount { get; set; } = 1;
        public int MaxTryAgainOnFailover { get; set; }
        public bool ParallelDownload { get; set; }
        public int ParallelCount { get; set; }
        public int Timeout { get; set; } = 1000;
        public bool RangeDownload { get; set; }
        public long MinimumSizeOfChunking { get; set; }
        public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(long receivedBytesSize, double progressPercentage)
        {
            ReceivedBytesSize = receivedBytesSize;
            ProgressPercentage = progressPercentage;
        }

        public long ReceivedBytesSize { get; }
        public double ProgressPercentage { get; }
    }

    public class DownloadService : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly DownloadConfiguration _config;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public DownloadService(DownloadConfiguration config)
        {
            _config = config;
        }

        /// <summary>
        /// Both events are raised on the SynchronizationContext current at this call, as WebClient does.
        /// </summary>
        public async Task DownloadFileTaskAsync(string url, string file)
        {
            var context = SynchronizationContext.Current;
            Exception error = null;
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    await FetchAsync(url, file, context).ConfigureAwait(false);
                    error = null;
                    break;
                }
                catch (Exception ex)
                {
                    error = ex;
                    if (_cancel.IsCancellationRequested || attempt >= _config.MaxTryAgainOnFailover) break;
                }
            }
            var cancelled = _cancel.IsCancellationRequested;
            var args = new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null);
            Raise(context, () => DownloadFileCompleted?.Invoke(this, args));
        }

        private async Task FetchAsync(string url, string file, SynchronizationContext context)
        {
            using (var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, _cancel.Token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var length = response.Content.Headers.ContentLength ?? 0;
                using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var output = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    if (_config.ReserveStorageSpaceBeforeStartingDownload && length > 0)
                    {
                        output.SetLength(length);
                    }
                    var buffer = new byte[_config.BufferBlockSize];
                    long received = 0;
                    while (true)
                    {
                        int read;
                        using (var block = CancellationTokenSource.CreateLinkedTokenSource(_cancel.Token))
                        {
                            block.CancelAfter(_config.Timeout);
                            read = await input.ReadAsync(buffer, 0, buffer.Length, block.Token).ConfigureAwait(false);
                        }
                        if (read == 0) break;
                        await output.WriteAsync(buffer, 0, read, _cancel.Token).ConfigureAwait(false);
                        received += read;
                        var args = new DownloadProgressChangedEventArgs(received, length > 0 ? received * 100.0 / length : 0);
                        Raise(context, () => DownloadProgressChanged?.Invoke(this, args));
                    }
                    output.SetLength(received);
                }
            }
        }

        private static void Raise(SynchronizationContext context, Action raise)
        {
            if (context == null) raise();
            else context.Post(_ => raise(), null);
        }

        public void CancelAsync()
        {
            _cancel.Cancel();
        }

        public void Dispose()
        {
            _cancel.Dispose();
        }
    }
}
