/*
 * A keypad page that serves four PIN jobs, chosen by its flags before it loads: creating a PIN,
 * changing it, the gate at app entry, and a one-off check of the current PIN. The digit and delete
 * buttons build an entry of up to eight digits, and OK interprets that entry according to the
 * mode. Every change is pushed as text into the shared data bound to the page. On success the page
 * sets a flag in that shared data and pops itself from the navigation stack; on failure it stays
 * and shows a message.
 */
namespace ValdeLor.Pages;

public partial class EnterPIN : ContentPage
{
    /// <summary>
    /// The entry holds eight digits at most. If each digit button adds one digit, the largest
    /// entry, 99999999, still fits an int for int.Parse.
    /// </summary>
    private const int c_nMaxDigits = 8;

    private string m_sDigits = string.Empty;
    /// <summary>
    /// The first of the two entries of a new PIN. Empty means the first entry is still awaited.
    /// </summary>
    private string m_sFirstEntry = string.Empty;
    /// <summary>
    /// Set once the current PIN has matched while changing the PIN. From then on EnteringNewPIN is
    /// true.
    /// </summary>
    private bool m_bCurrentPINChecked;
    private string m_sMessage = string.Empty;

    public bool MainPINEntry { get; set; }
    public bool CreatingPIN { get; set; }
    public bool ChangingPIN { get; set; }

    public EnterPIN()
    {
        InitializeComponent();

        try
        {
            BindingContext = MainPage.GlobalData;
            Loaded += OnPageLoaded;
        }
        catch (Exception) { }
    }

    private void OnPageLoaded(object? sender, EventArgs e)
    {
        try
        {
            // Only the plain check mode clears PINChecked on load, so a success left over from an
            // earlier check cannot count for this one.
            if (!MainPINEntry && !CreatingPIN && !ChangingPIN && MainPage.GlobalData != null)
                MainPage.GlobalData.PINChecked = false;

            BnCancel.IsVisible = !MainPINEntry;
        }
        catch (Exception) { }

        // Unsubscribes after the first Loaded event, so this setup runs only once in the page's
        // life.
        Loaded -= OnPageLoaded;
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try
        {
            ShowState();
        }
        catch (Exception) { }

        base.OnNavigatedTo(args);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true swallows the back button, so the entry gate cannot be left without a
        // correct PIN. The other modes clear PINBeingEntered and let the page be popped.
        if (MainPINEntry)
            return true;

        if (MainPage.GlobalData != null)
            MainPage.GlobalData.PINBeingEntered = false;
        return false;
    }

    /// <summary>
    /// Example: while changing, before the current PIN has matched, this is false, so OK compares
    /// the entry with the stored PIN. After a match it is true, and the next two entries set the
    /// new PIN.
    /// </summary>
    private bool EnteringNewPIN => CreatingPIN || (ChangingPIN && m_bCurrentPINChecked);

    private void ShowState()
    {
        if (MainPage.GlobalData == null)
            return;

        MainPage.GlobalData.PINTitle = CreatingPIN ? "Create PIN" : ChangingPIN ? "Change PIN" : "Enter PIN";
        // The prompt depends on the mode and, for a new PIN, on whether the first entry is already
        // held.
        MainPage.GlobalData.PINTypeMessage1 = !EnteringNewPIN ? (ChangingPIN ? "Enter your current PIN" : "Enter your PIN")
            : m_sFirstEntry.Length == 0 ? "Enter a new PIN" : "Enter the new PIN again";
        MainPage.GlobalData.PINTypeMessage2 = m_sMessage;
        // Shows one asterisk per typed digit and never the digits themselves.
        MainPage.GlobalData.PINDisplay = new string('*', m_sDigits.Length);
    }

    private void Digit_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Taps beyond eight digits are ignored, and no message is shown.
            if (sender is Button bnDigit && m_sDigits.Length < c_nMaxDigits)
            {
                m_sDigits += bnDigit.Text;
                m_sMessage = string.Empty;
                ShowState();
            }
        }
        catch (Exception) { }
    }

    private void Delete_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (m_sDigits.Length > 0)
            {
                // Drops the last digit. The current message stays, whereas a digit tap clears it.
                m_sDigits = m_sDigits[..^1];
                ShowState();
            }
        }
        catch (Exception) { }
    }

    private async void OK_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (MainPage.GlobalData == null)
                return;

            if (m_sDigits.Length == 0)
            {
                m_sMessage = "Please enter a PIN";
                ShowState();
                return;
            }

            string sEntered = m_sDigits;
            // Comparisons with the stored PIN are numeric, so 0123 and 123 match the same stored
            // value. The two entries of a new PIN are compared as strings.
            int nEntered = int.Parse(sEntered);
            // The typed digits are cleared whatever the outcome, so each OK starts a fresh entry.
            m_sDigits = string.Empty;
            m_sMessage = string.Empty;

            if (EnteringNewPIN)
            {
                if (m_sFirstEntry.Length == 0)
                {
                    m_sFirstEntry = sEntered;
                }
                else if (m_sFirstEntry == sEntered)
                {
                    MainPage.GlobalData.PIN = nEntered;
                    MainPage.GlobalData.PINEntered = true;
                    await Close();
                    return;
                }
                else
                {
                    // A mismatch also discards the first entry, so both entries must be typed
                    // again.
                    m_sFirstEntry = string.Empty;
                    m_sMessage = "The PINs did not match, please start again";
                }
            }
            else if (ChangingPIN)
            {
                // A wrong current PIN leaves the flag false, so the next OK checks the current PIN
                // again.
                m_bCurrentPINChecked = nEntered == MainPage.GlobalData.PIN;
                if (!m_bCurrentPINChecked)
                    m_sMessage = "Incorrect PIN";
            }
            else if (MainPINEntry)
            {
                // The duress PIN opens the gate just as the normal PIN does. This page sets no
                // other flag for it.
                if (nEntered == MainPage.GlobalData.PIN || nEntered == MainPage.GlobalData.DuressPIN)
                {
                    MainPage.GlobalData.PINEntered = true;
                    await Close();
                    return;
                }
                m_sMessage = "Incorrect PIN";
            }
            else if (nEntered == MainPage.GlobalData.PIN)
            {
                MainPage.GlobalData.PINChecked = true;
                await Close();
                return;
            }
            else
            {
                m_sMessage = "Incorrect PIN";
            }

            // Reached only when the page stays open, to show the next prompt or the message.
            ShowState();
        }
        catch (Exception) { }
    }

    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        try
        {
            await Close();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Clears PINBeingEntered and then pops the page. Every successful path and Cancel leave the
    /// page through here.
    /// </summary>
    private async Task Close()
    {
        if (MainPage.GlobalData != null)
            MainPage.GlobalData.PINBeingEntered = false;
        await Navigation.PopAsync();
    }
}
