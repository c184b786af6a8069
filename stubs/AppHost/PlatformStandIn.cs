// Stand-in for the phone platform's services that Xamarin.Forms asks for (Device.PlatformServices,
// system resources) and for the SQLite connection that the app's Android head provides through
// IDBInterface. Work sent to the main thread goes to the host's queue.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AccessControl.SQL;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppHost
{
    /// <summary>
    /// Answers the platform queries of Xamarin.Forms with fixed console values, and sends
    /// main-thread work and each timer tick to the given synchronization context; SqliteDatabase
    /// opens every connection on one file in the data folder, creating the folder first.
    /// </summary>
    class PlatformStandIn : IPlatformServices, ISystemResourcesProvider
    {
        readonly SynchronizationContext mainThread;

        public PlatformStandIn(SynchronizationContext mainThread)
        {
            this.mainThread = mainThread;
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);
        /// <summary>
        /// This stub throws instead of returning a working ticker as the Android platform does, so
        /// any animation fails here.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("No animations on the console");
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the console");
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size());
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() => { if (callback()) StartTimer(interval, callback); }));
        }
    }

    class SqliteDatabase : IDBInterface
    {
        readonly string file;

        public SqliteDatabase(string folder)
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "accesscontrol.db3");
        }

        public SQLiteConnection CreateConnection() => new SQLiteConnection(file);
    }
}
