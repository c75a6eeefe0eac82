/*
 * The app entry point. It opens the main page inside a navigation stack and tracks foreground
 * state in the shared data that MainPage holds. Going to sleep marks that data inactive, notes the
 * return from inactivity and clears the entered-PIN flag. Start and resume mark it active and call
 * the main page's PIN check. Any exception in these handlers is swallowed.
 */
namespace ValdeLor;

public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new NavigationPage(new MainPage()));
    }

    protected override void OnStart()
    {
        SetActive();
    }

    protected override void OnResume()
    {
        SetActive();
    }

    protected override void OnSleep()
    {
        try
        {
            if (MainPage.GlobalData != null)
            {
                MainPage.GlobalData.IsActive = false;
                MainPage.GlobalData.ReturningFromInactive = true;
                MainPage.GlobalData.PINEntered = false;
            }
        }
        catch (Exception) { }
    }

    private static void SetActive()
    {
        try
        {
            if (MainPage.GlobalData != null)
                MainPage.GlobalData.IsActive = true;

            MainPage.GetMainPage?.CheckIfPINRequired();
        }
        catch (Exception) { }
    }
}
