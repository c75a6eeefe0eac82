namespace ValdeLor.Pages;

public partial class PleaseWait : CommunityToolkit.Maui.Views.Popup
{
    public PleaseWait(string sMessage)
    {
		// Must run first, because it creates the Message label from the XAML before the text is
		// assigned below.
		InitializeComponent();

        try
        {
            //Set the popup to not go away when they touch outside the popup window
            this.CanBeDismissedByTappingOutsideOfPopup = false;

            Message.Text = sMessage;

        }
        catch(Exception ex)
        {
        }
	}

}

public class MonkeyTest
{
    public string Name { get; set; }

    public MonkeyTest(string sName)
    {
        Name = sName;
    }
}
