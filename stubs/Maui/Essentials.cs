// Stands in for .NET MAUI Essentials and its dispatcher: one UI thread with a queue and timers, Preferences and SecureStorage kept in files under DEVICE_DATA_DIR, and the device services the app calls.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    // The UI thread's queue; the device runs it until it has been idle for QuietMs.
    internal sealed class Dispatcher : SynchronizationContext, IDispatcher
    {
        private const int QuietMs = 200;
        internal static readonly Dispatcher Main = new();
        private readonly BlockingCollection<Action> m_bcQueue = [];
        internal int m_nThreadId = -1;

        internal void Attach()
        {
            m_nThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object? state) => m_bcQueue.Add(() => d(state));

        internal void RunUntilIdle(int nAtLeastMs)
        {
            Stopwatch sw = Stopwatch.StartNew();
            long lnLastWork = 0;
            while (true)
            {
                long lnWait = Math.Max(nAtLeastMs, lnLastWork + QuietMs) - sw.ElapsedMilliseconds;
                if (lnWait <= 0)
                    return;
                if (m_bcQueue.TryTake(out Action? a, (int)lnWait))
                {
                    try
                    {
                        a();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("! " + ex.Message);
                    }
                    lnLastWork = sw.ElapsedMilliseconds;
                }
            }
        }

        public IDispatcherTimer CreateTimer() => new DispatcherTimer();

        private sealed class DispatcherTimer : IDispatcherTimer
        {
            private Timer? m_tTimer;
            public TimeSpan Interval { get; set; }
            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                Timer? tTimer = null;
                tTimer = m_tTimer = new Timer(_ => Main.Post(_ => { if (m_tTimer == tTimer) Tick?.Invoke(this, EventArgs.Empty); }, null), null, Interval, Interval);
            }

            public void Stop()
            {
                m_tTimer?.Dispose();
                m_tTimer = null;
            }
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class MainThread
    {
        public static bool IsMainThread => Environment.CurrentManagedThreadId == Dispatcher.Main.m_nThreadId;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Dispatcher.Main.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (IsMainThread)
                return funcTask();
            TaskCompletionSource tcs = new();
            Dispatcher.Main.Post(async _ =>
            {
                try
                {
                    await funcTask();
                    tcs.SetResult();
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, null);
            return tcs.Task;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred }

    public class Browser
    {
        public static Browser Default { get; } = new();

        public Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            // Only logs the link and reports success. The MAUI Browser opens the link in a
            // browser.
            Screen.Log("browser opened " + uri);
            return Task.FromResult(true);
        }
    }
}

namespace Microsoft.Maui.Devices
{
    public class Vibration
    {
        public static Vibration Default { get; } = new();
        /// <summary>
        /// Always reports support, and Vibrate only logs. MAUI checks for and drives the device's
        /// vibrator.
        /// </summary>
        public bool IsSupported => true;
        public void Vibrate(TimeSpan duration) => Screen.Log($"vibrate {duration.TotalMilliseconds} ms");
    }

    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new("Android");
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Android, whereas MAUI reports the platform that is actually running.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly record struct DisplayInfo(double Width, double Height);

    public static class DeviceDisplay
    {
        /// <summary>
        /// A fixed 1080 by 2400 display, whereas MAUI reports the device's real display metrics.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new(1080, 2400);
    }
}

namespace Microsoft.Maui.Storage
{
    // One file of key/value pairs in the device's data folder.
    internal sealed class DataFile(string sFileName)
    {
        private static string Folder => Environment.GetEnvironmentVariable("DEVICE_DATA_DIR") is { Length: > 0 } sDir
            ? sDir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".valdelor-device");

        private string FilePath => Path.Combine(Folder, sFileName);

        internal Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? [] : [];

        internal string? Get(string sKey) => Load().GetValueOrDefault(sKey);

        internal void Set(string sKey, string? sValue)
        {
            Dictionary<string, string> d = Load();
            if (sValue == null)
                d.Remove(sKey);
            else
                d[sKey] = sValue;
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(d));
        }
    }

    public static class Preferences
    {
        /// <summary>
        /// Preferences are kept as strings in a JSON file, whereas MAUI on Android uses the
        /// platform's shared preferences.
        /// </summary>
        private static readonly DataFile s_dfPreferences = new("preferences.json");

        public static bool ContainsKey(string key) => s_dfPreferences.Get(key) != null;
        public static void Remove(string key) => s_dfPreferences.Set(key, null);
        public static void Set(string key, string value) => s_dfPreferences.Set(key, value);
        public static void Set(string key, bool value) => s_dfPreferences.Set(key, value.ToString());
        public static void Set(string key, DateTime value) => s_dfPreferences.Set(key, value.ToString("O"));
        public static string Get(string key, string defaultValue) => s_dfPreferences.Get(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => bool.TryParse(s_dfPreferences.Get(key), out bool b) ? b : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            DateTime.TryParse(s_dfPreferences.Get(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dt) ? dt : defaultValue;
    }

    public class SecureStorage
    {
        /// <summary>
        /// Values sit unencrypted in a JSON file, whereas MAUI encrypts them with keys from the
        /// Android keystore.
        /// </summary>
        private static readonly DataFile s_dfSecure = new("securestorage.json");

        public static SecureStorage Default { get; } = new();

        public Task<string?> GetAsync(string key) => Task.FromResult(s_dfSecure.Get(key));

        public static Task SetAsync(string key, string value)
        {
            s_dfSecure.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            s_dfSecure.Set(key, null);
            // Always returns true, whereas MAUI reports whether the key was removed.
            return true;
        }
    }
}
