/*
 * An empty holder for Windows-specific notification options.
 */
namespace Plugin.LocalNotification.WindowsOption;

public class WindowsOptions
{
}
