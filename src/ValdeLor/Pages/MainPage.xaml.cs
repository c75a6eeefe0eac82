/*
 * Runs the app's main map page. It shows a map, a row of four option buttons with two label pages,
 * and one connection to a chosen server. The constructor registers the page and a shared
 * GlobalDataVM in static fields, stamps the assembly version, and pushes PIN creation (when no PIN
 * exists) and then the server list page on top of itself. SetServer stores the chosen entry,
 * recentres the map and starts a short one-shot timer. The timer's tick drops any earlier
 * connection, then starts, connects and logs in a Pegasus.Server behind a wait popup, going back
 * to the server list on failure. A long press on the home button offers to save the current view
 * as that server's home region.
 */
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.ApplicationModel;
using ValdeLor.Models;
using ValdeLor.Pages;
using ValdeLor.Source;
using System.Reflection;

namespace ValdeLor
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Shared view model, created only if still null by a MainPage constructor and exposed
        /// through GlobalData, so later instances reuse the same object.
        /// </summary>
        private static GlobalDataVM? s_gdGlobalData;
        /// <summary>
        /// Set by each constructor, so GetMainPage returns the most recently built instance.
        /// </summary>
        private static MainPage?     s_mpMainPage;

        /// <summary>
        /// Set once the disclaimer is known to be accepted or has been queued, so
        /// CheckIfPINRequired starts it at most once per page instance.
        /// </summary>
        private bool m_bDisclaimerShown;
        /// <summary>
        /// Becomes true once Button4 has a positive Y, i.e. after layout. It only stops the
        /// off-thread branch of ScreenSetup from posting itself again.
        /// </summary>
        private bool m_bScreenResizeDone;
        /// <summary>
        /// Either 0 or 1, toggled by BnNext_Clicked. It picks the label set in SetupButtons, and
        /// Button2 and Button3 act only when it is 1.
        /// </summary>
        private int  m_nButtonPage;
        /// <summary>
        /// One-shot long-press timer: started on press, discarded on release, fires HomeTimer_Tick
        /// after 1500 ms.
        /// </summary>
        private IDispatcherTimer?   m_tHomeTimer;
        /// <summary>
        /// True while the set-home prompt is running, so BnHome_Clicked leaves the map alone during
        /// it.
        /// </summary>
        private bool                m_bDoingSetHomeLocation;
        /// <summary>
        /// Short timer that moves the connection work out of SetServer and onto a later dispatcher
        /// tick.
        /// </summary>
        private IDispatcherTimer?   m_tConnectToServer;
        private ServerEntry?        m_seServer;
        /// <summary>
        /// Live connection. Every failure path sets it back to null, so null means not connected
        /// and logged in.
        /// </summary>
        private Pegasus.Server?     m_sServer;

        public static GlobalDataVM? GlobalData  { get { return s_gdGlobalData; } }
        public static MainPage?     GetMainPage { get { return s_mpMainPage;   } }

        /// <summary>
        /// The static self-reference is set before InitializeComponent and before any child page is
        /// created, so GetMainPage is valid while those pages are built.
        /// </summary>
        public MainPage()
        {
            s_mpMainPage = this;
            Loaded += OnPageLoaded;

            InitializeComponent();

            try
            {
                // Both zoom buttons start hidden and disabled, so their click handlers cannot be
                // reached from them in this state.
                BnZoomIn.IsVisible  = false;
                BnZoomIn.IsEnabled  = false;
                BnZoomOut.IsVisible = false;
                BnZoomOut.IsEnabled = false;
                // Runs on the UI thread here, so it applies the page-0 labels straight away.
                ScreenSetup();

                s_gdGlobalData ??= new GlobalDataVM();
                BindingContext = s_gdGlobalData;

                int nVersionUsed = 4;
                Version? v = Assembly.GetExecutingAssembly().GetName().Version;
                if (v != null && v.MinorRevision == 0)
                {
                    nVersionUsed--;
                    if (v.Build == 0) { nVersionUsed--; }
                }
                if (GlobalData != null)
                {
                    GlobalData.Version = "V" + v?.ToString(nVersionUsed);
                }

                // A negative PIN means none is set. PINBeingEntered is raised first so
                // CheckIfPINRequired will not start a second entry page. Wait blocks until this
                // push finishes, so the server list pushed next sits above the PIN page.
                if (GlobalData != null && GlobalData.PIN < 0)
                {
                    GlobalData.PINBeingEntered = true;
                    EnterPIN ep = new EnterPIN();
                    ep.MainPINEntry = true;
                    ep.CreatingPIN  = true;
                    Navigation.PushAsync(ep).Wait();
                }

                // Not awaited. Startup, disconnect and failed connections all pass false here,
                // while the toolbar edit handler passes true.
                Navigation.PushAsync(new ServerListEdit(false));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unsubscribes itself after the first Loaded event, so this initial map placement happens
        /// once. Later placement goes through SetServer.
        /// </summary>
        private void OnPageLoaded(object? sender, EventArgs e)
        {
            try
            {
                SetupMap();
            }
            catch (Exception) { }

            Loaded -= OnPageLoaded;
        }

        /// <summary>
        /// On the UI thread it applies the button labels directly. From another thread it posts
        /// itself to the main thread instead, but only until the first layout has been seen.
        /// </summary>
        private void ScreenSetup()
        {
            try
            {
                if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
                {
                    SetupButtons();

                    if (!m_bScreenResizeDone && Button4.Y > 0)
                    {
                        m_bScreenResizeDone = true;
                    }
                }
                else
                {
                    if (!m_bScreenResizeDone)
                    {
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            ScreenSetup();
                            return;
                        });
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on every return to this page, so the labels and enabled state match m_nButtonPage
        /// again.
        /// </summary>
        protected override void OnNavigatedTo(NavigatedToEventArgs args)
        {
            try
            {
                ScreenSetup();
            }
            catch (Exception) { }

            base.OnNavigatedTo(args);
        }

        /// <summary>
        /// Runs only while GlobalData reports the app active. The disclaimer takes priority, and
        /// the PIN page appears only when a PIN exists, main-page PINs are on, and no entry is done
        /// or in progress. Both are started on background threads that marshal back to the UI
        /// thread.
        /// </summary>
        public void CheckIfPINRequired()
        {
            try
            {
                if (GlobalData != null && GlobalData.IsActive)
                {
                    if (!m_bDisclaimerShown)
                    {
                        // A stored acceptance date in 1980 or earlier counts as never accepted.
                        if (GlobalData.DisclaimerAccepted.Year > 1980) 
                        { 
                            m_bDisclaimerShown = true;
                            GlobalData.DisclaimerBeingShown = false;
                        }
                    }

                    if (!m_bDisclaimerShown)
                    {
                        // Flags are raised before the thread starts, so a repeat call before the
                        // page appears does not queue another disclaimer.
                        m_bDisclaimerShown = true;
                        GlobalData.DisclaimerBeingShown = true;
                        Thread t = new Thread(ShowDisclaimer_DoWork) { IsBackground = true };
                        t.Start();
                    }
                    else if (!GlobalData.DisclaimerBeingShown && GlobalData.UsePINMainPage && 
                             GlobalData.PIN >= 0 && !GlobalData.PINEntered && !GlobalData.PINBeingEntered)
                    {
                        // Raised before the thread starts for the same reason: a second call
                        // cannot launch a second PIN page.
                        GlobalData.PINBeingEntered = true;
                        Thread t = new Thread(ShowPINEntryMain_DoWork) { IsBackground = true };
                        t.Start();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Thread entry point. ShowDisclaimer catches its own exceptions, so none escape this async
        /// void method.
        /// </summary>
        private async void ShowDisclaimer_DoWork(object? obj)
        {
            await ShowDisclaimer();
        }

        /// <summary>
        /// Off the UI thread it re-runs itself on the main thread. WaitAsync only limits how long
        /// this caller waits, to 10 s; a timeout throws and is swallowed without cancelling the UI
        /// work.
        /// </summary>
        private async Task ShowDisclaimer()
        {
            try
            {
                if (!MainThread.IsMainThread)
                {
                    await MainThread.InvokeOnMainThreadAsync(ShowDisclaimer).WaitAsync(TimeSpan.FromSeconds(10));
                    return;
                }

                if (GlobalData != null)
                {
                    // Flags are set again because this method can be reached without
                    // CheckIfPINRequired having set them.
                    m_bDisclaimerShown = true;
                    GlobalData.DisclaimerBeingShown = true;

                    Disclaimer dDisclaimer = new Disclaimer();
                    await Navigation.PushAsync(dDisclaimer);
                }
            }
            catch (Exception) { }
        }

        private async void ShowPINEntryMain_DoWork(object? obj)
        {
            await ShowPINEntryMain();
        }

        /// <summary>
        /// Same marshalling pattern as ShowDisclaimer, with a 30-second limit on the wait.
        /// </summary>
        private async Task ShowPINEntryMain()
        {
            try
            {
                if (!MainThread.IsMainThread)
                {
                    await MainThread.InvokeOnMainThreadAsync(ShowPINEntryMain).WaitAsync(TimeSpan.FromSeconds(30));
                    return;
                }

                if (GlobalData != null) { GlobalData.PINBeingEntered = true; }
                EnterPIN ep = new EnterPIN();
                ep.MainPINEntry = true;
                await Navigation.PushAsync(ep);
            }
            catch (Exception) { }
        }

        private async void OnMainMenu(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new MainMenu());
            }
            catch (Exception) { }
        }

        private async void ServerListEdit_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new ServerListEdit(true));
            }
            catch (Exception) { }
        }

        private void Button1_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Acts only on button page 1, where it is labelled Disconnect. It drops the connection and
        /// the selected server, then returns to the server list.
        /// </summary>
        private async void Button2_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (m_nButtonPage == 1)
                {
                    m_sServer?.Disconnect();
                    m_sServer?.Dispose();
                    m_sServer = null;
                    m_seServer = null;
                    await Navigation.PushAsync(new ServerListEdit(false));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Acts only on button page 1, where it is labelled Main Menu.
        /// </summary>
        private async void Button3_Clicked(object sender, EventArgs e) 
        {
            try
            {
                if (m_nButtonPage == 1)
                {
                    await Navigation.PushAsync(new MainMenu());
                }
            }
            catch (Exception) { }
        }

        private void Button4_Clicked(object sender, EventArgs e) 
        {

        }

        /// <summary>
        /// With a server, the map shows its home region and the title shows its name, falling back
        /// to "Home". With none, the map shows a fixed centre at a 2100 km radius and the title is
        /// left unchanged.
        /// </summary>
        private void SetupMap()
        {
            try
            {
                if (m_seServer != null)
                {
                    Title = m_seServer.ServerName ?? "Home";
                    MyMap.MoveToRegion(m_seServer.Home);
                }
                else
                {
                    MyMap.MoveToRegion(Microsoft.Maui.Maps.MapSpan.FromCenterAndRadius(new Microsoft.Maui.Devices.Sensors.Location(-25.2744, 133.7751), Microsoft.Maui.Maps.Distance.FromKilometers(2100)));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Buttons 1–3 are re-enabled on every call, which undoes the disabling done while
        /// connecting. Button4 and its label are shown only on page 0.
        /// </summary>
        private void SetupButtons()
        {
            Button1.IsEnabled = true;
            Button2.IsEnabled = true;
            Button3.IsEnabled = true;

            if (m_nButtonPage == 0)
            {
                Button1Text.Text = "Option 1A";
                Button2Text.Text = "Option 2A";
                Button3Text.Text = "Option 3A";
                Button4Text.Text = "Option 4A";

                Button4.IsEnabled = true;
                Button4.IsVisible = true;

                Button4Text.IsEnabled = true;
                Button4Text.IsVisible = true;
            }
            else
            {
                Button1Text.Text = "Option 1B";
                Button2Text.Text = "Disconnect\nfrom server";
                Button3Text.Text = "Main\nMenu";
                Button4Text.Text = "Option 4B";

                Button4.IsEnabled = false;
                Button4.IsVisible = false;

                Button4Text.IsEnabled = false;
                Button4Text.IsVisible = false;
            }
        }

        /// <summary>
        /// Flips between the two label pages: (0+1)%2 = 1 and (1+1)%2 = 0.
        /// </summary>
        private void BnNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                m_nButtonPage = (m_nButtonPage + 1) % 2;
                SetupButtons();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Each label tap forwards to the matching button handler, so tapping the text behaves like
        /// pressing the button.
        /// </summary>
        private void Button1Text_Tapped(object sender, TappedEventArgs e)
        {
            try
            {
                Button1_Clicked(sender, e);
            }
            catch (Exception) { }
        }

        private void Button2Text_Tapped(object sender, TappedEventArgs e)
        {
            try
            {
                Button2_Clicked(sender, e);
            }
            catch (Exception) { }
        }

        private void Button3Text_Tapped(object sender, TappedEventArgs e)
        {
            try
            {
                Button3_Clicked(sender, e);
            }
            catch (Exception) { }
        }

        private void Button4Text_Tapped(object sender, TappedEventArgs e)
        {
            try
            {
                Button4_Clicked(sender, e);
            }
            catch (Exception) { }
        }

        private void Logo_Pressed(object? sender, EventArgs e)
        {

        }

        private void Logo_Released(object? sender, EventArgs e)
        {

        }

        /// <summary>
        /// Jumps back to the server's home view. Does nothing with no server selected or while the
        /// set-home prompt is open.
        /// </summary>
        private async void BnHome_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!m_bDoingSetHomeLocation && m_seServer != null)
                {
                    MyMap.MoveToRegion(m_seServer.Home);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Any pending long-press timer is stopped first, so only one timer can fire. Holding for
        /// 1500 ms triggers HomeTimer_Tick.
        /// </summary>
        private void BnHome_Pressed(object? sender, EventArgs e)
        {
            try
            {
                m_tHomeTimer?.Stop();
                m_tHomeTimer = null;

                int nPressWaitTimeMS = 1500;

                m_tHomeTimer = Application.Current?.Dispatcher.CreateTimer();
                m_tHomeTimer?.Interval = TimeSpan.FromMilliseconds(nPressWaitTimeMS);
                m_tHomeTimer?.Tick += HomeTimer_Tick;
                m_tHomeTimer?.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Releasing before 1500 ms discards the timer, so a short press stays a plain click.
        /// </summary>
        private void BnHome_Released(object? sender, EventArgs e)
        {
            try
            {
                m_tHomeTimer?.Stop();
                m_tHomeTimer = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Vibrates for 500 ms where supported, then asks whether to save the visible region's
        /// centre and radius as the server's home. The server list is saved even if no server is
        /// selected, because the ?. assignment simply skips then. The flag reset sits outside the
        /// try, so it is cleared even after an exception.
        /// </summary>
        private async void HomeTimer_Tick(object? sender, EventArgs e)
        {
            try
            {
                // Raised before the prompt, so a click arriving while the alert is open does not
                // move the map.
                m_bDoingSetHomeLocation = true;

                m_tHomeTimer?.Stop();
                m_tHomeTimer = null;
                if (Vibration.Default.IsSupported)
                {
                    Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(500));
                }

                if (await DisplayAlertAsync("Set Home", "Set Home location to current view?", "Yes", "No"))
                {
                    var s = MyMap.VisibleRegion;
                    if (s != null)
                    {
                        var p = s.Center;
                        var r = s.Radius;
                        m_seServer?.Home = Microsoft.Maui.Maps.MapSpan.FromCenterAndRadius(p, r);
                        GlobalData?.SaveServerList();
                    }
                }
            }
            catch (Exception) { }

            m_bDoingSetHomeLocation = false;
        }

        /// <summary>
        /// Keeps the current centre and halves the radius, e.g. 4000 m becomes 2000 m.
        /// </summary>
        private void BnZoomIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                var s = MyMap.VisibleRegion;
                if (s != null)
                {
                    var p = s.Center;
                    var r = s.Radius;
                    var n = Microsoft.Maui.Maps.Distance.FromMeters(r.Meters / 2.0);
                    MyMap.MoveToRegion(Microsoft.Maui.Maps.MapSpan.FromCenterAndRadius(p, n));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Keeps the current centre and doubles the radius, e.g. 4000 m becomes 8000 m.
        /// </summary>
        private void BnZoomOut_Clicked(object sender, EventArgs e)
        {
            try
            {
                var s = MyMap.VisibleRegion;
                if (s != null)
                {
                    var p = s.Center;
                    var r = s.Radius;
                    var n = Microsoft.Maui.Maps.Distance.FromMeters(r.Meters * 2.0);
                    MyMap.MoveToRegion(Microsoft.Maui.Maps.MapSpan.FromCenterAndRadius(p, n));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replacing any pending timer means repeated calls lead to one connection attempt, to the
        /// last server passed. The 15 ms delay lets the caller return before connecting starts.
        /// </summary>
        internal void SetServer(ServerEntry? seServer)
        {
            try
            {
                m_seServer = seServer;
                SetupMap();

                m_tConnectToServer?.Stop();
                m_tConnectToServer = null;

                int nConnectWaitTimeMS = 15;

                m_tConnectToServer = Application.Current?.Dispatcher.CreateTimer();
                m_tConnectToServer?.Interval = TimeSpan.FromMilliseconds(nConnectWaitTimeMS);
                m_tConnectToServer?.Tick += ConnectToServer_Tick;
                m_tConnectToServer?.Start();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// One-shot: stops its own timer first. It closes any existing connection, disables all
        /// four buttons, shows the wait popup between two short yields to the UI, then tries start,
        /// connect and login on fixed port 5014.
        /// </summary>
        private async void ConnectToServer_Tick(object? sender, EventArgs e)
        {
            string sError = string.Empty;

            try
            {
                m_tConnectToServer?.Stop();
                m_tConnectToServer = null;

                m_sServer?.Disconnect();
                m_sServer?.Dispose();
                m_sServer = null;

                Button1.IsEnabled = false;
                Button2.IsEnabled = false;
                Button3.IsEnabled = false;
                Button4.IsEnabled = false;

                await Task.Delay(2);
                this.ShowPopup(new PleaseWait("Connecting to server"));
                await Task.Delay(2);

                if (m_seServer != null)
                {
                    m_sServer = new Pegasus.Server(m_seServer.Address, 5014);
                    if(!m_sServer.Start(0))
                    {
                        sError = "Could not start server connection";
                        m_sServer?.Dispose();
                        m_sServer = null;
                    }
                    else
                    {
                        if (await m_sServer.Connect())
                        {
                            // A rejected login uses the server's ConnectError when set, otherwise
                            // a generic message, and then closes the connection.
                            if (!await m_sServer.Login(m_seServer.UserName, m_seServer.Password, m_seServer.Known, false))
                            {
                                sError = m_sServer.ConnectError ?? "Login information rejected by server";
                                m_sServer?.Disconnect();
                                m_sServer?.Dispose();
                                m_sServer = null;
                            }
                        }
                        else
                        {
                            sError = "Could not connect to server";
                            m_sServer?.Dispose();
                            m_sServer = null;
                        }
                    }
                }
                else
                {
                    sError = "No server selected";
                }

                // Closed on every path that does not throw, before any failure alert is shown.
                await this.ClosePopupAsync();

                // A null connection here means one of the failure branches ran. The reason is
                // shown and the server list is pushed again.
                if (m_sServer == null)
                {
                    await DisplayAlertAsync("Connection Failed", "Connection to the server failed:\n" + sError, "OK");

                    await Navigation.PushAsync(new ServerListEdit(false));
                }
            }
            catch (Exception) { }

            // Kept in its own try so the buttons are re-enabled and relabelled even when the
            // connection attempt threw.
            try
            {
                SetupButtons();
            }
            catch (Exception) { }
        }
    }
}
