/*
 * Main menu page: it binds to the shared MainPage.GlobalData object and turns button taps into a
 * short vibration followed by one action. The actions are pushing another page onto the navigation
 * stack, opening a download page in the browser, or quitting the app. Each handler wraps its work
 * in a try block whose catch discards any exception, so a failed step leaves the menu showing.
 */
namespace ValdeLor.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainMenu : ContentPage
{
    public MainMenu()
    {
        InitializeComponent();
        try
        {
            // The binding context is set after InitializeComponent, so the bindings declared in
            // XAML resolve against the static shared GlobalData object.
            this.BindingContext = MainPage.GlobalData;
        }
        catch (Exception ex) { }
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
    }
    protected override void OnNavigatingFrom(NavigatingFromEventArgs args)
    {
        base.OnNavigatingFrom(args);
    }

    private async void ChangePIN_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            // The 50 ms tap is only attempted where the device reports vibration support; every
            // button handler below starts the same way.
            if (Vibration.Default.IsSupported) Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(50));
            // The pushed EnterPIN page has its ChangingPIN flag set to true before it is shown.
            await Navigation.PushAsync(new EnterPIN { ChangingPIN = true });
        }
        catch (Exception ex) { }
    }
    private async void Disclaimer_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (Vibration.Default.IsSupported) Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(50));
            await Navigation.PushAsync(new Disclaimer());
        }
        catch (Exception ex) { }
    }
    private async void UserOptions_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            if (Vibration.Default.IsSupported) Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(50));
            await Navigation.PushAsync(new UserOptions());
        }
        catch (Exception ex) { }
    }
    private void CloseApp_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            if (Vibration.Default.IsSupported) Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(50));
            // The null-conditional skips Quit when no Application instance exists.
            Application.Current?.Quit();
        }
        catch (Exception ex) { }
    }
    private async void ServerSetup_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            if (Vibration.Default.IsSupported) Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(50));
            await Navigation.PushAsync(new ServerListEdit(true));
        }
        catch (Exception ex) { }
    }


    private void Logo_Pressed(object sender, EventArgs e)
    {

    }
    private void Logo_Released(object sender, EventArgs e)
    {

    }

    private async void GotoAppDownloadPage_Clicked(object sender, EventArgs e)
    {
        try {
            Uri uri = new Uri(@"https://downloads.example");
            // SystemPreferred lets the platform choose its preferred browser presentation for the
            // link.
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        catch(Exception ex) { }
    }

    private void ClearAllData_Clicked(object sender, EventArgs e)
    {
        
    }
}
