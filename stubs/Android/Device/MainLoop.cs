// The device's main (UI) thread: one loop that runs posted work in order, and a watch on HTTP requests in flight.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;

namespace Sydavex.Device
{
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly int _thread = Environment.CurrentManagedThreadId;

        public Action AfterItem;
        public DateTime LastRun = DateTime.UtcNow;

        public int Pending => _queue.Count;

        public override void Post(SendOrPostCallback d, object state)
        {
            // Posted work only waits in this queue until RunOne takes it, unlike the base
            // SynchronizationContext, whose Post hands the work to the thread pool.
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == _thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            // Returns this same instance, whereas the base SynchronizationContext returns a new
            // one.
            return this;
        }

        /// <summary>Runs one posted item, waiting up to timeout for one; false when none came.</summary>
        public bool RunOne(int timeoutMs)
        {
            if (!_queue.TryTake(out var item, timeoutMs))
                return false;
            Run(() => item.Callback(item.State));
            Run(AfterItem);
            LastRun = DateTime.UtcNow;
            return true;
        }

        public static void Run(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                Program.Report(ex);
            }
        }
    }

    /// <summary>Counts the app's HTTP requests in flight (the long-lived SignalR receive requests excepted).</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly ConcurrentDictionary<Guid, byte> InFlightIds = new ConcurrentDictionary<Guid, byte>();
        public static DateTime LastChange = DateTime.UtcNow;

        public static int InFlight => InFlightIds.Count;

        public static void Start()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.Re"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            var id = Get(e.Value, "LoggingRequestId") is Guid g ? g : Guid.Empty;
            if (e.Key == "System.Net.Http.Request")
            {
                var uri = (Get(e.Value, "Request") as HttpRequestMessage)?.RequestUri?.AbsolutePath ?? "";
                if (!(uri.Contains("/signalr/") && (uri.EndsWith("/connect") || uri.EndsWith("/reconnect") || uri.EndsWith("/poll"))))
                    InFlightIds[id] = 0;
            }
            else if (e.Key == "System.Net.Http.Response")
            {
                InFlightIds.TryRemove(id, out _);
            }
            LastChange = DateTime.UtcNow;
        }

        static object Get(object o, string property)
        {
            return o?.GetType().GetProperty(property)?.GetValue(o);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
