/*
 * Presentation settings for a notification on iOS, with a four-step priority scale. Banner
 * display, notification-centre display and the badge value are on by default, and priority starts
 * at Active.
 */
namespace Plugin.LocalNotification.iOSOption;

public class iOSOptions
{
    public bool HideForegroundAlert { get; set; }

    public bool PlayForegroundSound { get; set; }

    public bool PresentAsBanner { get; set; } = true;

    public bool ShowInNotificationCenter { get; set; } = true;

    public bool ApplyBadgeValue { get; set; } = true;

    public iOSPriority Priority { get; set; } = iOSPriority.Active;

    public double RelevanceScore { get; set; }

    public string SummaryArgument { get; set; } = string.Empty;

    public int SummaryArgumentCount { get; set; }
}

public enum iOSPriority
{
    Passive,
    Active,
    TimeSensitive,
    Critical
}

public class iOSGeofenceOptions
{
}
