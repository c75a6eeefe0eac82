/*
 * Plain data types that describe one local notification: its text, badge, image, platform options,
 * schedule and an optional geofence trigger. They hold values and derive a few readiness flags
 * from them, and they send nothing themselves. NotificationImage counts as present when any one of
 * its three sources has content. A geofence counts as one only when its centre is set and its
 * radius is positive.
 */
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;
using Plugin.LocalNotification.WindowsOption;

namespace Plugin.LocalNotification;

public class NotificationRequest
{
    public int BadgeNumber { get; set; }

    public NotificationCategoryType CategoryType { get; set; }

    public string? Description { get; set; }

    public string? Group { get; set; }

    public NotificationImage? Image { get; set; }

    public AndroidOptions? Android { get; set; }

    public iOSOptions? iOS { get; set; }

    public WindowsOptions? Windows { get; set; }

    public int NotificationId { get; set; }

    public string? ReturningData { get; set; }

    public NotificationRequestSchedule? Schedule { get; set; }

    public NotificationRequestGeofence? Geofence { get; set; }

    public bool Silent { get; set; }

    public string? Sound { get; set; }

    public string? Subtitle { get; set; }

    public string? Title { get; set; }
}

public class NotificationImage
{
    public byte[]? Binary { get; set; }

    public string? FilePath { get; set; }

    /// <summary>
    /// An empty byte array counts as absent, and so does a path or resource name that is only
    /// whitespace.
    /// </summary>
    public bool HasValue => (Binary != null && Binary.Length > 0) || !string.IsNullOrWhiteSpace(FilePath) || !string.IsNullOrWhiteSpace(ResourceName);

    public string? ResourceName { get; set; }
}

public enum NotificationCategoryType
{
    None,
    Status,
    Reminder,
    Alarm
}

public enum NotificationRepeat
{
    No,
    Daily,
    Weekly,
    TimeInterval
}

public class NotificationRequestSchedule
{
}

public class NotificationRequestGeofence
{
    [Flags]
    public enum GeofenceNotifyOn
    {
        /// <summary>
        /// These are bit flags, so they can be combined: OnEntry | OnExit gives 3.
        /// </summary>
        OnEntry = 1,
        OnExit = 2
    }

    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// A centre at exactly latitude 0 and longitude 0 counts as unset. A geofence centred there
        /// therefore reports IsGeofence false, whatever its radius.
        /// </summary>
        public bool IsPositionSet => Latitude != 0 || Longitude != 0;
    }

    /// <summary>
    /// By default the geofence notifies on entry only, not on exit.
    /// </summary>
    public GeofenceNotifyOn NotifyOn { get; set; } = GeofenceNotifyOn.OnEntry;

    public AndroidGeofenceOptions Android { get; set; } = new();

    public iOSGeofenceOptions IOS { get; set; } = new();

    public Position Center { get; set; } = new();

    public double RadiusInMeters { get; set; }

    public bool IsGeofence => Center.IsPositionSet && RadiusInMeters > 0;
}
