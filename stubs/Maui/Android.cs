// Stands in for Android and MAUI's Android host: the attributes and enums Platforms/Android uses, MauiApplication, MauiAppCompatActivity, the app builder and the notification manager.
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class NotificationManager
    {
        public static NotificationManager Default { get; } = new();

        /// <summary>
        /// CancelAll here only writes a log line, while the Android NotificationManager cancels
        /// every notification the app has shown.
        /// </summary>
        public void CancelAll() => Microsoft.Maui.Screen.Log("notifications cancelled");
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { SingleTop = 1 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }
}

namespace Android.OS
{
    public sealed class Bundle { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }
}

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp
    {
        internal Type? m_tApp;

        public static MauiAppBuilder CreateBuilder() => new();
    }

    public sealed class MauiAppBuilder
    {
        internal Type? m_tApp;

        public MauiApp Build() => new() { m_tApp = m_tApp };
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
        {
            builder.m_tApp = typeof(TApp);
            return builder;
        }

        /// <summary>
        /// UseMauiMaps returns the builder unchanged and registers no map handlers, unlike MAUI,
        /// which sets up the native map control.
        /// </summary>
        public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) => builder;
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication
    {
        internal static MauiApp? s_maApp;

        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public virtual void OnCreate() => s_maApp = CreateMauiApp();
    }

    public class MauiAppCompatActivity
    {
        internal void OnCreate(Bundle? savedInstanceState) => ((Application)Activator.CreateInstance(MauiApplication.s_maApp!.m_tApp!)!).Start();
        internal void OnStop() => Application.Current?.Sleep();
        internal void OnRestart() => Application.Current?.Resume();
    }
}
