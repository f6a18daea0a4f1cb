using System;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObnoLin.Tests
{
    /// <summary>
    /// Starts the app as Program does, on the phone stand-in, against the replacement servers
    /// (one for the whole run, since the app reads its addresses once), in a data folder of its
    /// own. Restart() is the next start of the app on the same phone data.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        static readonly int port = FreePort();

        /// <summary>Each run has a server of its own, always on this port, where the app looks.</summary>
        public static readonly string BaseUrl = $"http://127.0.0.1:{port}/";

        readonly Microsoft.AspNetCore.Builder.WebApplication server;

        static AppRun()
        {
            Environment.SetEnvironmentVariable("OBNOLIN_BASE_URL", BaseUrl);
            Environment.SetEnvironmentVariable("OBNOLIN_NEWS_API", BaseUrl + "graphql");
        }

        static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var free = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        readonly string home = Path.Combine(Path.GetTempPath(), "obnolin-test-" + Guid.NewGuid().ToString("N"));

        public AppRun(params string[] args)
        {
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            // Off the phone's main thread, which nobody runs while the server starts or stops.
            server = System.Threading.Tasks.Task.Run(() => BonusPortal.Portal.Start(port)).GetAwaiter().GetResult();
            Start(args);
        }

        public PhoneDevice Phone { get; private set; }

        public string DataFolder => Headless.Program.DataFolder;

        public string Screen => Phone.Screen;

        /// <summary>A new process has none of the last one's objects.</summary>
        void Start(string[] args)
        {
            SimpleIoc.Default.Reset();
            typeof(Plugin.MediaManager.CrossMediaManager).GetField("current", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            Phone = Headless.Program.Start(args);
            See("EINSTELLUNGEN");
        }

        public void Restart(params string[] args)
        {
            Phone.RunUntilIdle();
            Start(args);
        }

        public void See(string text, int seconds = 10)
        {
            Assert.True(Phone.WaitFor(text, seconds), $"\"{text}\" not on the screen:\n{Screen}");
        }

        public void Gone(string text, int seconds = 10)
        {
            Assert.True(Phone.RunUntil(() => !Screen.Contains(text), TimeSpan.FromSeconds(seconds)), $"\"{text}\" stays on the screen:\n{Screen}");
        }

        /// <summary>Holds the code before the camera once it reads again.</summary>
        public void Scan(string path)
        {
            See("(camera)");
            Do("scan " + BaseUrl + path);
        }

        public void Do(string line)
        {
            Phone.Command(line);
        }

        /// <summary>The line of the screen that holds the text.</summary>
        public string Line(string text) => Screen.Split('\n').FirstOrDefault(l => l.Contains(text));

        public void Dispose()
        {
            Phone.RunUntilIdle(100);
            System.Threading.Tasks.Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
            Assert.Empty(Phone.Crashes);
        }
    }
}
