/*
 * Shows the product disclaimer page and records the user's acceptance of it. The constructor fills
 * the text label. It then reads the acceptance date in the shared MainPage.GlobalData to decide
 * whether the Shell back button is offered and whether the Accept button shows an earlier
 * acceptance. Accept_Clicked stores the current time through GlobalData and pops the page.
 * OnBackButtonPressed blocks the hardware back key until an acceptance with a year after 1980 is
 * stored, and leaving the page clears GlobalData's DisclaimerBeingShown flag.
 */
using System.Diagnostics;
using ValdeLor.Models;

namespace ValdeLor.Pages;

public partial class Disclaimer : ContentPage
{
	public Disclaimer()
    {
		InitializeComponent();
		try
        {
            BindingContext = this;
            string sDisclaimerText = "Product Disclaimer:\n\n\"EGIS ASSIST\" is provided on an \"as is\" basis without any warranties or representations, express or implied.\n\nDesigned and developed by Example Systems P/L ABN 00 000 000 000.\n\nThe use of this app is at your own risk.  We make no guarantees regarding the accuracy, completeness, reliability, or availability of the app's features, content, or functionality. We do not warrant that the app will be error-free, secure, or uninterrupted.\n\nEGIS ASSIST may include third-party content, links to external websites, or integration with third-party services. We are not responsible for the accuracy, safety, or legality of any such third-party content, websites, or services. By using EGIS ASSIST you acknowledge and agree that we shall not be liable for any direct, indirect, incidental, consequential, or exemplary damages, including but not limited to damages for loss of profits, data, or other intangible losses, resulting from your use of the app.\n\nWe reserve the right to modify, suspend, or terminate the app at any time without prior notice. We also reserve the right to update this disclaimer without prior notice.\n\nIt is your responsibility to review and comply with all applicable laws, regulations, and guidelines in your jurisdiction related to the use of EGIS ASSIST.\n\nBy using the EGIS ASSIST you agree to the terms of this disclaimer. If you do not agree with any part of this disclaimer, please refrain from using the app.\n\nPlease note that this disclaimer does not override any rights or obligations that may be applicable under relevant consumer protection laws.\n\nDate of last update: 21/05/2025";
            // Swaps every occurrence of the embedded product name for the app's name before the
            // text is shown.
            sDisclaimerText = sDisclaimerText.Replace("EGIS ASSIST", "ValdeLor");
			// FindByName returns null if no element is named MainText, so the check leaves the
			// label empty instead of throwing.
			Label label = this.FindByName<Label>("MainText");
			if (label != null)
				label.Text = sDisclaimerText;
            // When GlobalData is null the lifted comparison yields false, so the back button stays
            // disabled and hidden; it only appears once an acceptance with a year after 1980 is
            // stored.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                IsEnabled = MainPage.GlobalData?.DisclaimerAccepted.Year > 1980,
                IsVisible = MainPage.GlobalData?.DisclaimerAccepted.Year > 1980
            });
            if (MainPage.GlobalData?.DisclaimerAccepted.Year > 1980)
            {
                Button oBut = this.FindByName<Button>("Accept");
                if (oBut != null)
                {
                    // Relabels the button with the stored acceptance date in dd/MM/yyyy form and
                    // recolours it; pressing it again still saves a new time.
                    oBut.Text = $"Accepted by user {MainPage.GlobalData?.DisclaimerAccepted:dd/MM/yyyy}";
                    oBut.BackgroundColor = Colors.Blue;
                    oBut.TextColor = Colors.White;
                }
            }
        } catch (Exception ex)
        {
            Debug.WriteLine($"Disclaimer.xaml.cs: {ex}");
        }
	}

    protected override bool OnBackButtonPressed()
    {
        // Returning true cancels the hardware back navigation, so back is blocked until acceptance
        // is stored; with GlobalData null the lifted comparison is false and back is allowed.
        return (MainPage.GlobalData?.DisclaimerAccepted.Year <= 1980);
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try
        {
            // The usable height is recomputed on every arrival; a failure is only logged so base
            // navigation handling still runs.
            MainPage.GlobalData?.SetUsableHeight();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Disclaimer.xaml.cs.OnNavigatedTo: {ex}");
        }
        base.OnNavigatedTo(args);
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        try
        {
            if (MainPage.GlobalData == null)
                return;
            MainPage.GlobalData.DisclaimerBeingShown = false;
        }
        catch (Exception e)
        {
            Debug.WriteLine($"Disclaimer.xaml.cs.OnNavigatedFrom: {e}");
        }
        base.OnNavigatedFrom(args);
    }

    private async void Accept_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (Microsoft.Maui.Devices.Vibration.Default.IsSupported)
                Microsoft.Maui.Devices.Vibration.Default.Vibrate(TimeSpan.FromSeconds(0.05));
            // The save runs before the pop, so an exception while saving skips the pop and leaves
            // the page open.
            MainPage.GlobalData?.SaveDisclaimerAccepted(DateTime.Now);
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Disclaimer.xaml.cs.Accept_Clicked: {ex}");
        }
    }
}
