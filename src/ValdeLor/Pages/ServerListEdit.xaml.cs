/*
 * Shows the saved servers in one of two modes chosen in the constructor. Edit mode shows the back
 * button, adds new servers from the bottom button and opens a server's setup when it is tapped.
 * Connect mode hides the back button, offers the main menu and hands the tapped server to the main
 * page. Initialise reloads the list from MainPage.GlobalData, sorted by Position, and
 * OnNavigatedTo runs it again on every return so that the entry last opened is centred.
 */
using ValdeLor.Source;

namespace ValdeLor.Pages
{
    public partial class ServerListEdit : ContentPage{

        bool                                            m_bEdit;
        protected  List<ValdeLor.Source.ServerEntry>   ServerList;
        /// <summary>
        /// Set once the list height has been fixed from a real layout, so later reloads keep that
        /// height.
        /// </summary>
        bool                                            m_bScreenResizeDone;
        /// <summary>
        /// The entry last sent to ServerSetup, used to scroll the list back to it after returning.
        /// </summary>
        protected ServerEntry       m_seScrollTo;

        public ServerListEdit(bool bEdit)
        {
            ServerList              = new ();

            m_bEdit                 = bEdit;
            InitializeComponent();
            try{
                Shell.SetBackButtonBehavior( this, new BackButtonBehavior() { IsVisible = m_bEdit, IsEnabled = m_bEdit } );

                Loaded                  +=  OnPageLoaded;
                Title                   =   m_bEdit ? "Edit Servers"        :   "Connect to Server";
                BnBottom.Text           =   m_bEdit ? "Add New Server"      :   "Main Menu";

                Initialise();
            }catch(Exception){}
        }

        void OnPageLoaded(object sender, System.EventArgs e){
        }
        protected override bool OnBackButtonPressed(){
            // Returning true cancels the hardware back press, so it only goes through in edit
            // mode.
            return !m_bEdit;
        }

        protected override void OnNavigatedTo(NavigatedToEventArgs args){
            try{
                Initialise(m_seScrollTo);
            }catch(Exception){}
            base.OnNavigatedTo(args);
        }

        void Initialise(ValdeLor.Source.ServerEntry? seScrollTo = null){
            try {
                if(MainThread.IsMainThread){

                    // Before layout both Y values can be zero, so the gap is not positive and the
                    // next call tries again; with BnBottom at 600 and BoxTest at 100 the list gets
                    // 480.
                    if(!m_bScreenResizeDone && (BnBottom.Y - BoxTest.Y - 20) > 0) { 
                        m_bScreenResizeDone     =   true;
                        ServerListView.MaximumHeightRequest = BnBottom.Y - BoxTest.Y - 20;
                        ServerListView.HeightRequest = BnBottom.Y - BoxTest.Y - 20;
                    }

                    // Detached first because the same List instance is refilled, and List<T>
                    // raises no change events.
                    ServerListView.ItemsSource  =   null;

                    ServerList.Clear();
                    ServerList.AddRange( MainPage.GlobalData?.ServerList??[] );
                    // Ascending Position decides the display order.
                    ServerList.Sort((a, b) => { return a.Position.CompareTo(b.Position); });

                    ServerListView.ItemsSource  =   ServerList;
                    
                    ServerListView.IsEnabled    =   ( ServerList.Count > 0 );  
                    ServerListView.IsVisible    =   ( ServerList.Count > 0 );  
                    NoServersSetup.IsVisible    =   ( ServerList.Count == 0 );
                    NoServersSetup.IsEnabled    =   ( ServerList.Count == 0 );

                    if(seScrollTo != null){
                        ServerListView.ScrollTo( seScrollTo, position: ScrollToPosition.Center );
                    };
                }else{ 
                    // Off the main thread the same reload is queued onto it with the same scroll
                    // target.
                    MainThread.BeginInvokeOnMainThread(() => { Initialise(seScrollTo); }); 
                }
            }catch(Exception){}
        }

        async void BnBottom_Clicked(object sender, System.EventArgs e){
            try{
                if(m_bEdit){
                    // The new blank entry is kept so the list can scroll to it once setup returns.
                    m_seScrollTo = new ValdeLor.Source.ServerEntry();
                    await this.Navigation.PushAsync(new ServerSetup(m_seScrollTo, bNew:true ));
                }else{
                    await Navigation.PushAsync(new MainMenu());
                }
            }catch(Exception){}
        }

        void ServerListView_SelectionChanged(object sender, SelectionChangedEventArgs e){
            try{
            }catch(Exception){}
        }

        async void Server_Clicked(object sender, System.EventArgs e){
            try{
                var bnServer = sender as Button;
                if (bnServer != null) {
                    // The tapped row's ServerEntry comes from the button's BindingContext; any
                    // other sender does nothing.
                    var seServer = bnServer.BindingContext as ServerEntry;
                    if (seServer != null) {
                        if (m_bEdit) {
                            m_seScrollTo = seServer;
                            await this.Navigation.PushAsync(new ServerSetup(seServer));
                        }else{
                            MainPage.GetMainPage?.SetServer( seServer );
                            await this.Navigation.PopAsync();
                        }
                    }
                }
            }catch(Exception){}
        }

        void Logo_Pressed(object sender, System.EventArgs e){
        }

        void Logo_Released(object sender, System.EventArgs e){
        }
    };
}
