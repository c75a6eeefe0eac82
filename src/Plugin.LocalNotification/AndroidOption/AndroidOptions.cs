/*
 * Android option holders: two carry nothing, one holds a launch-priority flag.
 */
namespace Plugin.LocalNotification.AndroidOption;

public class AndroidOptions
{
}

public class AndroidLaunch
{
    public bool InHighPriority { get; set; }
}

public class AndroidGeofenceOptions
{
}
