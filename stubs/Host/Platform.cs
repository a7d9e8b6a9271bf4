// The phone's stand-in: the platform part of Xamarin.Forms (main thread, timers, ticker, sizes) and the idle check.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObneLin.Host
{
    /// <summary>The app's main thread: one thread pumping a queue, with its SynchronizationContext.
    /// It counts what keeps the app busy: queued work, running async void methods, timers about to
    /// fire for the first time.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(Action Work, bool Counts)> _queue = new BlockingCollection<(Action, bool)>();
        readonly Thread _thread;
        int _pending;     // queued or running work that counts
        int _asyncVoids;  // async void methods not finished yet
        readonly List<DateTime> _firstTicks = new List<DateTime>();
        readonly HashSet<Timer> _timers = new HashSet<Timer>();  // keeps running timers alive

        public MainThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (work, counts) in _queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e) { Crash(e); }
                finally { if (counts) Interlocked.Decrement(ref _pending); }
            }
        }

        public static void Crash(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Console.Out.WriteLine($"[crash] {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine(e);
        }

        public void Enqueue(Action work, bool counts = true)
        {
            if (counts) Interlocked.Increment(ref _pending);
            _queue.Add((work, counts));
        }

        /// <summary>Runs work on the main thread and waits for it; exceptions come back to the caller.</summary>
        public T Invoke<T>(Func<T> work)
        {
            if (IsCurrent) return work();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { result = work(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new TargetInvocationException(error);
            return result;
        }

        public void Invoke(Action work) => Invoke(() => { work(); return 0; });

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref _asyncVoids);
        public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoids);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Device.StartTimer: the callback runs on the main thread until it returns false.
        /// Until its first tick a timer counts as work about to happen (if due within 2 s); after that
        /// it is a periodic timer and its ticks do not keep the app busy.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var due = DateTime.UtcNow + interval;
            lock (_firstTicks) _firstTicks.Add(due);
            bool first = true;
            Timer timer = null;
            timer = new Timer(_ => Enqueue(() =>
            {
                if (first)
                {
                    first = false;
                    lock (_firstTicks) _firstTicks.Remove(due);
                }
                bool again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else lock (_timers) { _timers.Remove(timer); timer.Dispose(); }
                }
            }, counts: first), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (_timers) _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>What the app is busy with, or null when idle. Async void methods left waiting
        /// on an open dialog do not count: the app waits for the user.</summary>
        public string BusyWith(bool dialogOpen)
        {
            if (Volatile.Read(ref _pending) > 0) return "work queued on the main thread";
            if (Volatile.Read(ref _asyncVoids) > 0 && !dialogOpen) return $"{_asyncVoids} async void method(s) running";
            if (HttpWatch.InFlight > 0) return $"{HttpWatch.InFlight} HTTP request(s) in flight";
            var soon = DateTime.UtcNow.AddSeconds(2);
            lock (_firstTicks) return _firstTicks.Any(d => d <= soon) ? "a timer about to fire" : null;
        }
    }

    /// <summary>Counts HTTP requests in flight, through the HttpClient diagnostics events.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int _inFlight;
        public static int InFlight => Volatile.Read(ref _inFlight);

        public static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>Animations end at once, as on a phone with animations switched off; other ticker
    /// users get a tick every 16 ms on the main thread.</summary>
    sealed class HostTicker : Ticker
    {
        readonly MainThread _main;
        Timer _timer;
        public HostTicker(MainThread main) { _main = main; }
        public override bool SystemEnabled => false;
        protected override void EnableTimer() =>
            _timer = new Timer(_ => _main.Enqueue(() => SendSignals(), counts: false), null, 16, 16);
        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>An Android phone of 1080x1920 pixels at density 3 (360x640).</summary>
    sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app's isolated storage (Xamarin.Forms keeps its image cache there): the folder "store"
    /// in the app's data folder (OBNELIN_DATA, or ~/.obnelin).</summary>
    sealed class HostStorage : IIsolatedStorageFile
    {
        static string Full(string path)
        {
            var folder = Environment.GetEnvironmentVariable("OBNELIN_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".obnelin");
            return Path.Combine(folder, "store", path);
        }

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    sealed class HostPlatformServices : IPlatformServices
    {
        readonly MainThread _main;
        public HostPlatformServices(MainThread main) { _main = main; }

        public bool IsInvokeRequired => !_main.IsCurrent;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => _main.Enqueue(action);
        public Ticker CreateTicker() => new HostTicker(_main);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage();

        public void OpenUriAction(Uri uri) => Console.Out.WriteLine($"[open] {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _main.StartTimer(interval, callback);

        public void QuitApplication() => Console.Out.WriteLine("[quit] the app closed itself");

        /// <summary>What a renderer would measure: text at about half the font size per character,
        /// wrapped to the width; other views 40x40.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view.GetType().GetProperty("Text")?.GetValue(view) as string) ?? "";
            double font = view.GetType().GetProperty("FontSize")?.GetValue(view) is double f && f > 0 ? f : 14;
            double width = text.Length == 0 ? 40 : text.Length * font * 0.5 + (view is Label ? 0 : 24);
            if (!double.IsInfinity(widthConstraint) && widthConstraint >= 0) width = Math.Min(width, widthConstraint);
            double lines = text.Length == 0 ? 1 : Math.Ceiling(text.Length * font * 0.5 / Math.Max(width, 1));
            double height = view is Label ? lines * font * 1.3 : Math.Max(40, lines * font * 1.3 + 16);
            return new SizeRequest(new Size(width, height));
        }
    }
}
