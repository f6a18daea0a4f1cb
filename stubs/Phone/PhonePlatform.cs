// Stand-in for the phone that Xamarin.Forms draws on: the platform services, one main thread with
// its SynchronizationContext, a ticker that ends animations at once, the app's Properties kept in
// a file, and the system resources. No screen is drawn; PhoneDevice shows the screen as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>The phone's main thread: a queue of work that runs only on the thread that made it.</summary>
    public class MainThread : SynchronizationContext
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);

        public MainThread()
        {
            Thread = Thread.CurrentThread;
        }

        public Thread Thread { get; }

        public bool IsCurrent => Thread.CurrentThread == Thread;

        public event Action<Exception> Crashed;

        public void Enqueue(Action action)
        {
            queue.Enqueue(action);
            signal.Set();
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        /// <summary>
        /// The base SynchronizationContext runs the callback on the calling thread. Here a call
        /// from another thread is queued and blocks until the main thread runs it in RunPending,
        /// and only a call from the main thread runs at once.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            var done = new ManualResetEventSlim();
            Enqueue(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>
        /// The base class returns a new context for each copy, but here the same instance comes
        /// back, so every copy posts into this one queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs what is queued now and what that queues in turn, up to a bound, so that a loop of
        /// posts cannot hold the phone; true when anything ran.
        /// </summary>
        public bool RunPending()
        {
            var ran = false;
            for (var budget = 10000; budget > 0 && queue.TryDequeue(out var action); budget--)
            {
                ran = true;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
            }
            return ran;
        }

        public void Wait(TimeSpan timeout) => signal.WaitOne(timeout);
    }

    class PhoneTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void DisableTimer()
        {
        }

        protected override void EnableTimer()
        {
        }
    }

    class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainThread mainThread;
        readonly Action<Uri> openUri;
        readonly Action quit;

        public PhonePlatformServices(MainThread mainThread, Action<Uri> openUri, Action quit)
        {
            this.mainThread = mainThread;
            this.openUri = openUri;
            this.quit = quit;
        }

        public bool IsInvokeRequired => !mainThread.IsCurrent;

        /// <summary>
        /// Always Dark, whereas a real platform reports the user's setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Enqueue(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default, and no platform colors are looked up.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage(Path.Combine(Path.GetDirectoryName(PhoneProperties.File), "Cache"));

        public void OpenUriAction(Uri uri) => openUri(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => mainThread.Enqueue(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => quit();

        /// <summary>A line of text is 7 units a letter and 20 high; anything else is 40 square.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as InputView)?.Text;
            if (text == null)
                return new SizeRequest(new Size(40, 40));
            var width = Math.Max(1, text.Length * 7.0);
            // Text is measured by its length alone. For example, 100 letters under a 360-wide
            // constraint give a width of 700 and 2 lines, so the request is 360 by 40. A real
            // platform measures the rendered glyphs in their font.
            var lines = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 1 : Math.Ceiling(width / widthConstraint);
            return new SizeRequest(new Size(Math.Min(width, double.IsInfinity(widthConstraint) ? width : widthConstraint), 20 * lines));
        }
    }

    /// <summary>The app's own storage, a folder in its data folder.</summary>
    class PhoneStorage : IIsolatedStorageFile
    {
        readonly string root;

        public PhoneStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class PhoneResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, so the Device.Styles keys that a platform's provider would
        /// fill in are missing.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in a file in the app's data folder.</summary>
    class PhoneProperties : IDeserializer
    {
        public static string File;

        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if (System.IO.File.Exists(File))
            {
                using (var stream = System.IO.File.OpenRead(File))
                    result = (Dictionary<string, object>)Serializer.ReadObject(stream);
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = System.IO.File.Create(File))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }
}
