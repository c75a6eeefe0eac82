/*
 * A MAUI page for editing one server entry, new or existing: its name, address, user name,
 * password, "known" value and place in the server list. The constructor fills the Entry controls
 * and a position picker. Every later edit sets a dirty flag and reruns UpdateControls, which flags
 * empty required fields and enables Save only when something changed and nothing is missing.
 * Saving copies the values into the entry, adds a new entry to MainPage.GlobalData.ServerList,
 * renumbers all positions to stay 1..N without gaps or duplicates, and persists the list. Delete
 * follows the same renumber-and-save path, and a connection test logs in on port 5014.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValdeLor.Models;
using ValdeLor.Pegasus;
using ValdeLor.Source;

namespace ValdeLor.Pages
{
    public partial class ServerSetup : ContentPage
    {
        #region Fields

        /// <summary>
        /// Used as is only when the constructor receives null; otherwise it is replaced by the
        /// caller's entry, which is then edited in place on save.
        /// </summary>
        private readonly ServerEntry m_seServer = new();
        /// <summary>
        /// Dirty flag set by any edit after setup and cleared only by a save; it drives the Save
        /// button state, the Cancel caption and the prompts in Cancel and Test Connection.
        /// </summary>
        private bool m_bDataChanged;
        /// <summary>
        /// True until the first save adds the entry to the shared list, so a repeated save never
        /// adds it twice; while true the picker offers one extra slot.
        /// </summary>
        private bool m_bIsNewServer;
        /// <summary>
        /// Set after a test finishes so the result colour and caption stay visible until the next
        /// UpdateControls run restores the default button look.
        /// </summary>
        private bool m_bResetTestConnection;
        /// <summary>
        /// Position the entry held when the page opened or after the last renumber;
        /// RenumberServerPositions compares against it to tell whether the entry moved toward the
        /// front.
        /// </summary>
        private int m_nOriginalPosition = -1;
        /// <summary>
        /// Starts true so the TextChanged and SelectedIndexChanged events raised while the
        /// constructor fills the controls do not mark the data as changed.
        /// </summary>
        private bool m_bDoingSetup = true;

        #endregion

        #region Class life cycle

        public ServerSetup(ServerEntry seServer, bool bNew = false)
        {
            InitializeComponent();

            try
            {
                m_bDoingSetup = true;
                // The toolbar back button is hidden and disabled, so leaving goes through Cancel
                // or Delete, which pop the page themselves.
                Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false, IsEnabled = false });
                m_bIsNewServer = bNew;
                if (seServer != null)
                {
                    m_seServer = seServer;
                }

                BindingContext = m_seServer;
                ServerNameEntry.Text = m_seServer.ServerName;
                ServerAddressEntry.Text = m_seServer.Address;
                UserNameEntry.Text = m_seServer.UserName;
                PasswordEntry.Text = m_seServer.Password;
                KnownEntry.Text = m_seServer.Known;

                ListPositionPicker.Items.Clear();
                // The null-coalescing applies to the whole sum, so without global data the picker
                // gets the single item "1"; with 3 servers and a new entry it gets "1" to "4".
                for (int i = 1; i <= (MainPage.GlobalData?.ServerList.Count + (m_bIsNewServer ? 1 : 0) ?? 1); i++)
                {
                    ListPositionPicker.Items.Add(i.ToString());
                }

                // An out-of-range position is moved to the last slot, e.g. a new entry with
                // Position 0 and 4 picker items becomes 4.
                if (m_seServer.Position < 1 || m_seServer.Position > ListPositionPicker.Items.Count)
                {
                    m_seServer.Position = ListPositionPicker.Items.Count;
                }

                // Picker indexes are zero-based while positions start at 1.
                ListPositionPicker.SelectedIndex = m_seServer.Position - 1;
                m_nOriginalPosition = m_seServer.Position;
                UpdateControls();
            }
            catch (Exception)
            {

            }

            // Cleared outside the try so the change handlers work even if setup threw part way.
            m_bDoingSetup = false;
        }
        #endregion

        #region Back Press Trap

        /// <summary>
        /// Returning true consumes the hardware back press, matching the hidden toolbar back
        /// button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Each of the five fields is required and whitespace-only text counts as missing. A
        /// field's error label is shown while it is empty. Save is enabled only when the data is
        /// dirty and no field is missing.
        /// </summary>
        private void UpdateControls()
        {
            try
            {
                bool bRequiredFieldMissing = false;

                // Check for missing required fields
                if (ServerNameEntry.Text == null || ServerNameEntry.Text.Trim().Length == 0)
                {
                    bRequiredFieldMissing = true;
                    ErrorServerNameRequired.IsVisible = true;
                    ErrorServerNameRequired.IsEnabled = true;
                }
                else
                {
                    ErrorServerNameRequired.IsVisible = false;
                    ErrorServerNameRequired.IsEnabled = false;
                }

                if (ServerAddressEntry.Text == null || ServerAddressEntry.Text.Trim().Length == 0)
                {
                    bRequiredFieldMissing = true;
                    ErrorServerAddressRequired.IsVisible = true;
                    ErrorServerAddressRequired.IsEnabled = true;
                }
                else
                {
                    ErrorServerAddressRequired.IsVisible = false;
                    ErrorServerAddressRequired.IsEnabled = false;
                }

                if (UserNameEntry.Text == null || UserNameEntry.Text.Trim().Length == 0)
                {
                    bRequiredFieldMissing = true;
                    ErrorUserNameRequired.IsVisible = true;
                    ErrorUserNameRequired.IsEnabled = true;
                }
                else
                {
                    ErrorUserNameRequired.IsVisible = false;
                    ErrorUserNameRequired.IsEnabled = false;
                }

                if (PasswordEntry.Text == null || PasswordEntry.Text.Trim().Length == 0)
                {
                    bRequiredFieldMissing = true;
                    ErrorPasswordRequired.IsVisible = true;
                    ErrorPasswordRequired.IsEnabled = true;
                }
                else
                {
                    ErrorPasswordRequired.IsVisible = false;
                    ErrorPasswordRequired.IsEnabled = false;
                }

                if (KnownEntry.Text == null || KnownEntry.Text.Trim().Length == 0)
                {
                    bRequiredFieldMissing = true;
                    ErrorKnownRequired.IsVisible = true;
                    ErrorKnownRequired.IsEnabled = true;
                }
                else
                {
                    ErrorKnownRequired.IsVisible = false;
                    ErrorKnownRequired.IsEnabled = false;
                }

                // Save stays disabled even with all fields filled until the user edits something.
                SaveServerBn.IsEnabled = m_bDataChanged && !bRequiredFieldMissing;
                SaveServerBn.BackgroundColor = SaveServerBn.IsEnabled ? Colors.Blue : Colors.Gray;
                SaveServerBn.TextColor = Colors.White;

                CancelBn.Text = m_bDataChanged ? "Cancel Changes" : "Back";

                // Runs once after a test result was shown; the reset flag is cleared here so later
                // calls leave the button alone.
                if (m_bResetTestConnection)
                {
                    m_bResetTestConnection = false;
                    TestConnectionBn.Text = "Test Connection";
                    TestConnectionBn.BackgroundColor = Microsoft.Maui.Graphics.Color.Parse("#87C947");
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Like the four other entry handlers and the picker handler, this ignores changes raised
        /// during constructor setup.
        /// </summary>
        private void ServerNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (m_bDoingSetup == false)
                {
                    m_bDataChanged = true;
                    UpdateControls();
                }
            }
            catch (Exception)
            {

            }
        }

        private void ServerAddressEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (m_bDoingSetup == false)
                {
                    m_bDataChanged = true;
                    UpdateControls();
                }
            }
            catch (Exception)
            {

            }
        }

        private void UserNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (m_bDoingSetup == false)
                {
                    m_bDataChanged = true;
                    UpdateControls();
                }
            }
            catch (Exception)
            {

            }
        }

        private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (m_bDoingSetup == false)
                {
                    m_bDataChanged = true;
                    UpdateControls();
                }
            }
            catch (Exception)
            {

            }
        }

        private void KnownEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (m_bDoingSetup == false)
                {
                    m_bDataChanged = true;
                    UpdateControls();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A change of list position alone counts as a data change and enables Save.
        /// </summary>
        private void ListPositionPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (m_bDoingSetup == false)
                {
                    m_bDataChanged = true;
                    UpdateControls();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Unsaved edits are saved first so the test uses what is on screen. Answering No, or
        /// having Save disabled because a required field is empty, ends the handler without
        /// testing.
        /// </summary>
        private async void TestConnection_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (m_bDataChanged)
                {
                    bool response = await DisplayAlertAsync("Data Changed", "The data has been changed.\nSave data and test connection?\nIf \"No\" the test will NOT be carried out.", "Yes", "No");
                    if (response == false || SaveServerBn.IsEnabled == false)
                        return;

                    // Called synchronously, so m_seServer holds the new values before
                    // TestConnection reads them.
                    SaveServer_Clicked(sender, e);
                }

                //  do actual test
                TestConnection();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// After confirmation, the entry is removed, the remaining positions are closed up, the
        /// list is flagged as changed and saved, and the page is popped.
        /// </summary>
        private async void DeleteServer_Clicked(object sender, EventArgs e)
        {
            try
            {
                string MessageBoxText = "Server: " + m_seServer.ServerName + "\nAre you sure you want to delete the server?";
                bool response = await DisplayAlertAsync("Delete Server", MessageBoxText, "Yes", "No");

                if (response)
                {
                    MainPage.GlobalData?.ServerList.Remove(m_seServer);
                    RenumberServerPositions(m_seServer, ref m_nOriginalPosition);
                    if (MainPage.GlobalData is not null)
                        MainPage.GlobalData.ServerDataChanged = true;
                    MainPage.GlobalData?.SaveServerData();
                    await Navigation.PopAsync();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Repeats passes until one pass changes nothing. A pass first closes the lowest gap in
        /// 1..max by shifting every later entry down one, e.g. 1,3,4 becomes 1,2,3. Only when there
        /// are no gaps does it resolve the first duplicated position. Entries after that position
        /// shift up by (group size - 1), then members of the group are bumped by one. Example:
        /// A1,B2,C3 and the current entry moved from 4 to 2 gives duplicate 2; C becomes 4, B
        /// becomes 3, and the current entry keeps 2.
        /// </summary>
        private static void RenumberServerPositions(ServerEntry seCurrentServer, ref int nOriginalPosition)
        {
            try
            {
                var bDoMove = true;

                while (bDoMove == true)
                {
                    bDoMove = false;

                    // A fresh copy each pass; it holds the same entry objects, so position edits
                    // change the shared list.
                    var serversList = MainPage.GlobalData?.ServerList.ToList() ?? [];
                    // An empty list yields -1, skipping the gap pass; the duplicate pass then
                    // finds nothing and the loop ends.
                    int nMaxPos = serversList.MaxBy(se => se.Position)?.Position ?? -1;

                    if (nMaxPos > 0)
                    {
                        List<int> missingPositions = Enumerable.Range(1, nMaxPos).Except(serversList.Select(se => se.Position)).ToList();

                        if (missingPositions.Count > 0)
                        {
                            int nMissingPos = missingPositions.Min();

                            foreach (var se in serversList.Where(se => se.Position > nMissingPos).ToList())
                            {
                                --se.Position;
                                bDoMove = true;
                            }
                        }
                    }

                    // Duplicates are handled only in a pass with no gaps, so the offsets below
                    // work on a contiguous numbering.
                    if (bDoMove == false)
                    {
                        var grpWPosDups = serversList.GroupBy(se => se.Position).Where(g => g.Count() > 1);

                        if (grpWPosDups.Any())
                        {
                            bDoMove = true;
                            var theGroup = grpWPosDups.First()!;
                            // Copied into a local because C# does not allow a ref parameter inside
                            // a lambda.
                            int nOrigPos = nOriginalPosition;
                            // True only when the current entry is in the group and now sits before
                            // its original position, i.e. it was moved toward the front.
                            bool bHasCurSvrBeenMoved = theGroup.Any(se => se == seCurrentServer && seCurrentServer.Position < nOrigPos);
                            bool bDoNotCompensate = !bHasCurSvrBeenMoved;
                            int nOffset = theGroup.Count() - 1;

                            foreach (var se in serversList.Where(se => se.Position > theGroup.First().Position).ToList())
                            {
                                se.Position += nOffset;
                            }

                            foreach (var se in theGroup)
                            {
                                // If the current entry moved forward, every other group member is
                                // bumped and it keeps the contested slot. Otherwise the first
                                // member in list order keeps the slot and the rest are bumped.
                                // Groups larger than two leave duplicates that later passes
                                // resolve.
                                if ((se != seCurrentServer || bDoNotCompensate) && bHasCurSvrBeenMoved)
                                    se.Position++;
                                bHasCurSvrBeenMoved = true;
                            }
                        }
                    }
                }

                // Stored so the next save compares against the position the entry now holds.
                nOriginalPosition = seCurrentServer.Position;
            }
            catch (Exception)
            { }
        }

        private void SaveServer_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Without edits nothing is written, and only UpdateControls runs.
                if (m_bDataChanged)
                {
                    m_seServer.ServerName = ServerNameEntry.Text.Trim();
                    m_seServer.Address = ServerAddressEntry.Text.Trim();
                    m_seServer.UserName = UserNameEntry.Text.Trim();
                    // Unlike the other fields, the password is stored untrimmed.
                    m_seServer.Password = PasswordEntry.Text;
                    m_seServer.Known = KnownEntry.Text.Trim();
                    // Converts the zero-based picker index back to a 1-based position.
                    m_seServer.Position = ListPositionPicker.SelectedIndex + 1;

                    if (m_bIsNewServer)
                    {
                        m_bIsNewServer = false;
                        MainPage.GlobalData?.ServerList.Add(m_seServer);
                    }

                    // Runs for existing entries too, since a changed position creates a duplicate
                    // and may leave a gap.
                    RenumberServerPositions(m_seServer, ref m_nOriginalPosition);
                    if (MainPage.GlobalData is not null)
                        MainPage.GlobalData.ServerDataChanged = true;
                    MainPage.GlobalData?.SaveServerData();

                    m_bDataChanged = false;
                }

                // Refreshes the Save and Cancel state and restores the test button if a result was
                // showing.
                UpdateControls();
            }
            catch (Exception)
            { }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Confirmation is asked only when there are unsaved edits; answering No keeps the
                // page open.
                if (m_bDataChanged == true)
                {
                    bool response = await DisplayAlertAsync("Unsaved Changes", "You have unsaved changes. Are you sure you want to cancel?", "Yes", "No");
                    if (response == false)
                        return;
                }

                await Navigation.PopAsync();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Tests the saved entry values: start the server object on the entry's address and port
        /// 5014, connect, then log in with the user name, password and known value. The button is
        /// disabled while this runs. Any exception's message becomes the failure text.
        /// </summary>
        private async void TestConnection()
        {
            string sErrorMessage = string.Empty;
            bool bSuccess = false;

            try
            {
                TestConnectionBn.IsEnabled = false;
                TestConnectionBn.BackgroundColor = Colors.LightBlue;

                using (var sServer = new Server(m_seServer.Address, 5014))
                {
                    if (sServer.Start(0))
                    {
                        bool bConnected = false;

                        if (sServer.Connected == false)
                        {
                            bConnected = await sServer.Connect();

                            if (bConnected == false)
                            {
                                sErrorMessage = "Could not connect to server. Please check the server address and your network connection.";
                            }
                        }

                        if (bConnected)
                        {
                            if (await sServer.Login(m_seServer.UserName, m_seServer.Password, m_seServer.Known, true))
                            {
                                bSuccess = true;
                            }
                            else
                            {
                                // A server-reported error is preferred over the generic login
                                // message.
                                sErrorMessage = sServer.ConnectError ?? "Login failed. Please check your username, password, and known values.";
                            }
                        }

                        sServer.Stop();
                    }
                    else
                    {
                        sErrorMessage = "Could not connect to server. Please check the server address and your network connection.";
                    }
                }
            }
            catch (Exception ex)
            {
                sErrorMessage = ex.Message;
            }

            // Shows the outcome, colours the button green or orange and re-enables it. It sets the
            // reset flag so the next UpdateControls returns the button to its default caption and
            // colour.
            try
            {
                if (bSuccess)
                {
                    await DisplayAlertAsync("Test Successful", "The test was successful", "OK");
                    TestConnectionBn.BackgroundColor = Colors.Green;
                    TestConnectionBn.Text = "Test Successful";
                }
                else
                {
                    await DisplayAlertAsync("Test Failed", "An error occurred during the test:\n" + sErrorMessage, "OK");
                    TestConnectionBn.BackgroundColor = Colors.Orange;
                    TestConnectionBn.Text = "Test Failed";
                }

                TestConnectionBn.IsEnabled = true;
                m_bResetTestConnection = true;
            }
            catch (Exception)
            { }
        }

        #endregion

        private void Logo_Pressed(object? sender, EventArgs e)
        { }

        private void Logo_Released(object? sender, EventArgs e)
        { }
    }
}
