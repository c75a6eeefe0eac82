/*
 * A single shared instance that cancels every notification through the Android notification
 * manager, then reports true.
 */
namespace Plugin.LocalNotification;

public class LocalNotificationCenter
{
    public static LocalNotificationCenter Current { get; } = new();

    public bool CancelAll()
    {
        Android.App.NotificationManager.Default.CancelAll();
        return true;
    }
}
