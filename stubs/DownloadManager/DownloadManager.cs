// Stand-in for the Xam.Plugins.DownloadManager package: downloads over HTTP into
// $SYDAVEX_DATA_DIR/Downloads (default ~/.sydavex-device/Downloads). A started file joins the
// queue as RUNNING and is fetched after the files started before it; when it ends it becomes
// COMPLETED or FAILED and leaves the queue, and each change of the queue raises CollectionChanged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus { INITIALIZED, RUNNING, COMPLETED, FAILED }

    public interface IDownloadFile
    {
        string Url { get; }

        /// <summary>Sent with the request; "name" also names the saved file.</summary>
        IDictionary<string, string> Headers { get; }

        DownloadFileStatus Status { get; }
    }

    public interface IDownloadManager : INotifyCollectionChanged
    {
        IEnumerable<IDownloadFile> Queue { get; }

        Func<IDownloadFile, string> PathNameForDownloadedFile { get; }

        IDownloadFile CreateDownloadFile(string url);

        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new HttpDownloadManager();
    }

    internal class DownloadFile : IDownloadFile
    {
        public string Url { get; set; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public DownloadFileStatus Status { get; set; }
    }

    internal class HttpDownloadManager : IDownloadManager
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly ObservableCollection<IDownloadFile> _queue = new ObservableCollection<IDownloadFile>();
        private Task _last = Task.CompletedTask;

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { _queue.CollectionChanged += value; }
            remove { _queue.CollectionChanged -= value; }
        }

        public IEnumerable<IDownloadFile> Queue => _queue;

        /// <summary>The "name" header, else the last segment of the URL's path, in the downloads folder.</summary>
        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; } = file =>
        {
            var dir = Environment.GetEnvironmentVariable("SYDAVEX_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sydavex-device");
            }
            var name = file.Headers.TryGetValue("name", out var header) ? header : new Uri(file.Url).Segments.Last();
            name = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(dir, "Downloads", name);
        };

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFile { Url = url, Status = DownloadFileStatus.INITIALIZED };
        }

        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var download = (DownloadFile)file;
            download.Status = DownloadFileStatus.RUNNING;
            _queue.Add(download);
            _last = Download(download, _last);
        }

        /// <summary>
        /// Continues on the caller's synchronization context, so the queue changes reach the
        /// handlers on the thread that started the download. Downloads run one at a time, in the
        /// order they were started.
        /// </summary>
        private async Task Download(DownloadFile file, Task before)
        {
            await before;
            try
            {
                var path = PathNameForDownloadedFile(file);
                var request = new HttpRequestMessage(HttpMethod.Get, file.Url);
                foreach (var header in file.Headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (var response = await Client.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, bytes);
                }
                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[DownloadManager] " + file.Url + " failed: " + ex.Message);
                file.Status = DownloadFileStatus.FAILED;
            }
            _queue.Remove(file);
        }
    }
}
