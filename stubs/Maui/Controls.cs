// Stands in for .NET MAUI's controls (Microsoft.Maui.Controls): plain objects that hold what the app sets, with navigation, alerts and bindings; no layout or drawing.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class Element
    {
        private Element? m_eParent;
        private object? m_oBindingContext;
        private object? m_oBoundSource;
        internal readonly List<(PropertyInfo Property, BindingBase Binding)> m_lBindings = [];
        internal readonly Dictionary<string, object> m_dNames = [];
        internal string? m_sName;

        internal Element? Parent
        {
            get => m_eParent;
            set { m_eParent = value; ApplyBindingContext(); }
        }

        public object? BindingContext
        {
            get => m_oBindingContext ?? m_eParent?.BindingContext;
            set { m_oBindingContext = value; ApplyBindingContext(); }
        }

        internal virtual IEnumerable<Element> LogicalChildren => [];

        public T FindByName<T>(string name) => m_dNames.TryGetValue(name, out object? o) ? (T)o : default!;

        internal void ApplyBindingContext()
        {
            object? oSource = BindingContext;
            if (m_lBindings.Count > 0 && !ReferenceEquals(oSource, m_oBoundSource))
            {
                if (m_oBoundSource is INotifyPropertyChanged npcOld)
                    npcOld.PropertyChanged -= Source_PropertyChanged;
                if (oSource is INotifyPropertyChanged npcNew)
                    npcNew.PropertyChanged += Source_PropertyChanged;
                m_oBoundSource = oSource;
            }
            UpdateBindings();
            foreach (Element e in LogicalChildren.Where(e => e.m_oBindingContext == null))
                e.ApplyBindingContext();
        }

        /// <summary>
        /// Values only flow from the source to the target here, so typing in an Entry or toggling a
        /// Switch never writes back, unlike MAUI, where Entry.Text and Switch.IsToggled bind
        /// two-way by default.
        /// </summary>
        internal void UpdateBindings()
        {
            object? oSource = BindingContext;
            if (oSource == null)
                return;
            foreach ((PropertyInfo pi, BindingBase b) in m_lBindings)
            {
                if (b.TryGetValue(oSource, pi.PropertyType, out object? oValue))
                    pi.SetValue(this, oValue);
            }
        }

        /// <summary>
        /// Any PropertyChanged from the source re-reads every binding of this element, whatever
        /// property changed, where MAUI updates only the bindings on that property.
        /// </summary>
        private void Source_PropertyChanged(object? sender, PropertyChangedEventArgs e) => UpdateBindings();
    }

    public class VisualElement : Element
    {
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public Color? BackgroundColor { get; set; }
        /// <summary>
        /// Y is always 0 here because nothing is laid out, while in MAUI it is the element's
        /// laid-out position.
        /// </summary>
        public double Y => 0;
        public double HeightRequest { get; set; } = -1;
        public double MaximumHeightRequest { get; set; } = double.PositiveInfinity;
    }

    public class View : VisualElement
    {
        public List<TapGestureRecognizer> GestureRecognizers { get; } = [];
    }

    public class Layout : View
    {
        public List<View> Children { get; } = [];
        internal override IEnumerable<Element> LogicalChildren => Children;
    }

    public class AbsoluteLayout : Layout { }
    public class Grid : Layout { }
    public class StackLayout : Layout { }
    public class VerticalStackLayout : Layout { }
    public class BoxView : View { }

    public class ContentView : View
    {
        private View? m_vContent;
        public View? Content
        {
            get => m_vContent;
            set { m_vContent = value; if (value != null) value.Parent = this; }
        }
        internal override IEnumerable<Element> LogicalChildren => m_vContent == null ? [] : [m_vContent];
    }

    public class ScrollView : ContentView { }

    public class Label : View
    {
        public string Text { get; set; } = string.Empty;
    }

    public class Button : View
    {
        public string Text { get; set; } = string.Empty;
        public Color? TextColor { get; set; }
        public event EventHandler? Clicked;
        public event EventHandler? Pressed;
        public event EventHandler? Released;
        internal void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
        internal void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);
        internal void SendReleased() => Released?.Invoke(this, EventArgs.Empty);
    }

    public class Entry : View
    {
        private string m_sText = string.Empty;
        public bool IsPassword { get; set; }
        public event EventHandler<TextChangedEventArgs>? TextChanged;
        public string Text
        {
            get => m_sText;
            set
            {
                string sOld = m_sText;
                m_sText = value ?? string.Empty;
                if (sOld != m_sText)
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }
    }

    public class Switch : View
    {
        private bool m_bToggled;
        public event EventHandler<ToggledEventArgs>? Toggled;
        public bool IsToggled
        {
            get => m_bToggled;
            set
            {
                if (m_bToggled == value)
                    return;
                m_bToggled = value;
                Toggled?.Invoke(this, new ToggledEventArgs());
            }
        }
    }

    public class Picker : View
    {
        private int m_nSelectedIndex = -1;
        public IList<string> Items { get; } = new List<string>();
        public event EventHandler? SelectedIndexChanged;
        public int SelectedIndex
        {
            get => m_nSelectedIndex;
            set
            {
                if (m_nSelectedIndex == value)
                    return;
                m_nSelectedIndex = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class CollectionView : View
    {
        private IEnumerable? m_ieItemsSource;
        private readonly List<View> m_lItemViews = [];
        public DataTemplate? ItemTemplate { get; set; }
        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;
        public IEnumerable? ItemsSource
        {
            get => m_ieItemsSource;
            set
            {
                m_ieItemsSource = value;
                m_lItemViews.Clear();
                // Item views are built once when the source is set, so later adds or removes in an
                // ObservableCollection are not shown, unlike MAUI's CollectionView, which follows
                // collection changes.
                foreach (object oItem in value ?? Array.Empty<object>())
                {
                    View vItem = Xaml.XamlLoader.CreateContent(ItemTemplate!, oItem);
                    vItem.Parent = this;
                    m_lItemViews.Add(vItem);
                }
            }
        }
        internal override IEnumerable<Element> LogicalChildren => m_lItemViews;
        /// <summary>
        /// ScrollTo does nothing here, while MAUI scrolls the list to the item.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position = ScrollToPosition.MakeVisible) { }
    }

    public enum ScrollToPosition { MakeVisible, Center }

    public class DataTemplate
    {
        internal System.Xml.Linq.XElement? m_xContent;
        internal Element? m_eRoot;
    }

    public class TapGestureRecognizer
    {
        public event EventHandler<TappedEventArgs>? Tapped;
        internal void SendTapped(View vView) => Tapped?.Invoke(vView, new TappedEventArgs());
    }

    public class TextChangedEventArgs : EventArgs { }
    public class ToggledEventArgs : EventArgs { }
    public class TappedEventArgs : EventArgs { }
    public class SelectionChangedEventArgs : EventArgs { }
    public class NavigatedToEventArgs : EventArgs { }
    public class NavigatedFromEventArgs : EventArgs { }
    public class NavigatingFromEventArgs : EventArgs { }

    public class ResourceDictionary : Dictionary<string, object> { }

    public interface IValueConverter
    {
        object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[]? values, Type targetType, object? parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        internal abstract bool TryGetValue(object oSource, Type tTarget, out object? oValue);
    }

    public class Binding : BindingBase
    {
        public string Path { get; set; } = string.Empty;
        public IValueConverter? Converter { get; set; }

        internal override bool TryGetValue(object oSource, Type tTarget, out object? oValue)
        {
            // Only a single property name on the source is looked up, so a dotted path such as A.B
            // finds nothing, unlike MAUI bindings, which follow the whole path.
            PropertyInfo? pi = oSource.GetType().GetProperty(Path);
            oValue = pi?.GetValue(oSource);
            if (Converter != null)
                oValue = Converter.Convert(oValue, tTarget, null, CultureInfo.CurrentCulture);
            return pi != null;
        }
    }

    public class MultiBinding : BindingBase
    {
        public List<BindingBase> Bindings { get; } = [];
        public IMultiValueConverter? Converter { get; set; }

        internal override bool TryGetValue(object oSource, Type tTarget, out object? oValue)
        {
            object[] aoValues = Bindings.Select(b => b.TryGetValue(oSource, typeof(object), out object? o) ? o! : null!).ToArray();
            oValue = Converter?.Convert(aoValues, tTarget, null, CultureInfo.CurrentCulture);
            return Converter != null;
        }
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page?> PopAsync();
    }

    public class Page : VisualElement
    {
        private bool m_bLoaded;
        internal NavigationPage? m_npOwner;
        internal readonly List<Page> m_lPendingPushes = [];

        public string Title { get; set; } = string.Empty;
        public ResourceDictionary Resources { get; set; } = [];
        public INavigation Navigation => new PageNavigation(this);
        public event EventHandler? Loaded;

        public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel) => Screen.ShowAlert(title, message, [accept, cancel]);

        public Task DisplayAlertAsync(string title, string message, string cancel) => Screen.ShowAlert(title, message, [cancel]);

        protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }
        protected virtual void OnNavigatedFrom(NavigatedFromEventArgs args) { }
        protected virtual void OnNavigatingFrom(NavigatingFromEventArgs args) { }
        protected virtual bool OnBackButtonPressed() => false;

        internal bool SendBackButtonPressed() => OnBackButtonPressed();

        internal void SendShown()
        {
            if (!m_bLoaded)
            {
                m_bLoaded = true;
                Loaded?.Invoke(this, EventArgs.Empty);
            }
            OnNavigatedTo(new NavigatedToEventArgs());
        }

        internal void SendLeft()
        {
            OnNavigatingFrom(new NavigatingFromEventArgs());
            OnNavigatedFrom(new NavigatedFromEventArgs());
        }

        private sealed class PageNavigation(Page pPage) : INavigation
        {
            public Task PushAsync(Page page)
            {
                if (pPage.m_npOwner != null)
                    pPage.m_npOwner.Push(page);
                else
                    pPage.m_lPendingPushes.Add(page);
                // A page that is not yet in a NavigationPage queues the push until it is added to
                // one, where MAUI on Android throws an InvalidOperationException.
                return Task.CompletedTask;
            }

            public Task<Page?> PopAsync() => Task.FromResult(pPage.m_npOwner?.Pop());
        }
    }

    public class ContentPage : Page
    {
        private View? m_vContent;
        public View? Content
        {
            get => m_vContent;
            set { m_vContent = value; if (value != null) value.Parent = this; }
        }
        internal override IEnumerable<Element> LogicalChildren => m_vContent == null ? [] : [m_vContent];
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> m_lStack = [];
        private bool m_bShown;

        public NavigationPage(Page root) => Push(root);

        internal Page CurrentPage => m_lStack[^1];

        internal void Push(Page pPage)
        {
            if (m_bShown)
                CurrentPage.SendLeft();
            m_lStack.Add(pPage);
            pPage.m_npOwner = this;
            if (m_bShown)
                pPage.SendShown();
            foreach (Page pPending in pPage.m_lPendingPushes.ToList())
                Push(pPending);
            pPage.m_lPendingPushes.Clear();
        }

        internal Page? Pop()
        {
            if (m_lStack.Count < 2)
                return null;
            Page pTop = CurrentPage;
            pTop.SendLeft();
            m_lStack.Remove(pTop);
            CurrentPage.SendShown();
            return pTop;
        }

        internal void Show()
        {
            m_bShown = true;
            CurrentPage.SendShown();
        }
    }

    public class Window(Page page)
    {
        public Page Page { get; } = page;
    }

    public class Application
    {
        internal Window? m_wWindow;

        public static Application? Current { get; private set; }

        public Dispatching.IDispatcher Dispatcher => Dispatching.Dispatcher.Main;

        public void Quit()
        {
            Screen.Log("app closed");
            // Quit only logs and sets a flag here, while MAUI closes the app.
            Screen.Quit = true;
        }

        protected virtual Window CreateWindow(IActivationState? activationState) => throw new NotSupportedException();
        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        internal void Start()
        {
            Current = this;
            m_wWindow = CreateWindow(null);
            (m_wWindow.Page as NavigationPage)?.Show();
            OnStart();
        }

        internal void Sleep() => OnSleep();
        internal void Resume() => OnResume();
    }

    public class BackButtonBehavior
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
    }

    public static class Shell
    {
        /// <summary>
        /// The behaviour is dropped here, while MAUI attaches it to the page.
        /// </summary>
        public static void SetBackButtonBehavior(Page page, BackButtonBehavior value) { }
    }
}

namespace Microsoft.Maui
{
    public interface IActivationState { }

    // The phone's screen: open alerts and popups, and a log of what the device does.
    internal static class Screen
    {
        internal static readonly List<(string Title, string Message, string[] Buttons, TaskCompletionSource<bool> Result)> Alerts = [];
        internal static readonly List<CommunityToolkit.Maui.Views.Popup> Popups = [];
        internal static bool Quit;

        internal static void Log(string sText) => Console.WriteLine("* " + sText);

        internal static Task<bool> ShowAlert(string sTitle, string sMessage, string[] asButtons)
        {
            TaskCompletionSource<bool> tcs = new();
            Alerts.Add((sTitle, sMessage, asButtons, tcs));
            return tcs.Task;
        }

        internal static bool Answer(string sButton)
        {
            int nIndex = Alerts.Count > 0 ? Array.IndexOf(Alerts[0].Buttons, sButton) : -1;
            if (nIndex < 0)
                return false;
            TaskCompletionSource<bool> tcs = Alerts[0].Result;
            Alerts.RemoveAt(0);
            tcs.SetResult(nIndex == 0);
            return true;
        }
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    public enum XamlCompilationOptions { Compile }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }
}
