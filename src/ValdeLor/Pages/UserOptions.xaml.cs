/*
 * Settings page whose switch turns PIN protection of the main page on or off, but only after the
 * PIN entry page is passed. Toggling sets two flags and pushes EnterPIN; on return, OnNavigatedTo
 * saves the new value if GlobalData.PINChecked is true, otherwise it resets the switch to the
 * stored value.
 */
using ValdeLor.Models;

namespace ValdeLor.Pages;

public partial class UserOptions : ContentPage
{
	/// <summary>
	/// Set just before pushing EnterPIN so the next OnNavigatedTo knows it is returning from it.
	/// </summary>
	private bool m_bReturningFromPIN = false;
	private bool m_bPinForMainPage = false;
	/// <summary>
	/// Starts true so setting the switch in the constructor does not start the PIN flow.
	/// </summary>
	private bool m_bDoingSetup = true;

	public UserOptions()
	{
		InitializeComponent();

		try
		{
			BindingContext = MainPage.GlobalData;
			UsePINMainPage.IsToggled = MainPage.GlobalData != null && MainPage.GlobalData.UsePINMainPage;
		}
		catch { }

        m_bDoingSetup = false;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try
        {
            // Resetting IsToggled below raises Toggled again; this flag makes the handler return
            // early.
            m_bDoingSetup = true;

            if (MainPage.GlobalData != null)
                MainPage.GlobalData.ReturningFromInactive = false;

            if (m_bReturningFromPIN)
            {
                m_bReturningFromPIN = false;

                if (m_bPinForMainPage)
                {
                    m_bPinForMainPage = false;
                    if (MainPage.GlobalData != null && MainPage.GlobalData.PINChecked)
                        MainPage.GlobalData.SaveUsePINMainPage(UsePINMainPage.IsToggled);
                    else
                        UsePINMainPage.IsToggled = MainPage.GlobalData != null && MainPage.GlobalData.UsePINMainPage;
                }
            }

            Plugin.LocalNotification.LocalNotificationCenter.Current.CancelAll();
        }
        catch { }
        m_bDoingSetup = false;
        base.OnNavigatedTo(args);
    }

    private async void UsePINMainPage_Toggled(object sender, ToggledEventArgs e)
    {
        try
        {
            if (m_bDoingSetup)
                return;

            if (MainPage.GlobalData != null)
                MainPage.GlobalData.PINBeingEntered = true;
            m_bPinForMainPage = true;

            m_bReturningFromPIN = true;
            await Navigation.PushAsync(new EnterPIN());
            return;
        }
        catch { }
    }

    private void Logo_Pressed(object sender, EventArgs e)
    {
    }

    private void Logo_Released(object sender, EventArgs e)
    {

    }
}
