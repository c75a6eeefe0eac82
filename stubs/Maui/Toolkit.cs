// Stands in for CommunityToolkit.Maui: its Popup, the page extensions that show and close one, InvertedBoolConverter and UseMauiCommunityToolkit.
using System.Globalization;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : null;
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        /// <summary>
        /// The popup is only recorded and logged here, not displayed as in the Toolkit.
        /// </summary>
        public static void ShowPopup(this Page page, Popup popup)
        {
            Screen.Popups.Add(popup);
            Screen.Log("popup opened: " + string.Join(" / ", Labels(popup)));
        }

        private static IEnumerable<string> Labels(Element e) => (e is Label l ? [l.Text] : Array.Empty<string>()).Concat(e.LogicalChildren.SelectMany(Labels));

        /// <summary>
        /// The most recently opened popup is closed, whichever page asks.
        /// </summary>
        public static Task ClosePopupAsync(this Page page)
        {
            if (Screen.Popups.Count > 0)
            {
                Screen.Popups.RemoveAt(Screen.Popups.Count - 1);
                Screen.Log("popup closed");
            }
            return Task.CompletedTask;
        }
    }
}
