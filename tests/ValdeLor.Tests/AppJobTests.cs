using Xunit;

namespace ValdeLor.Tests;

// The app's jobs, run in the device stand-in as a person would; one collection, as they share the tracking server's port.
[CollectionDefinition("device")]
public class DeviceCollection : ICollectionFixture<PinnedDevice> { }

// A device's data after a first run: disclaimer accepted, server Alpha (127.0.0.1, alice/secret/77) added, PIN 1234 created.
public sealed class PinnedDevice
{
    /// <summary>
    /// The data folder filled once by the constructor. Tests never run in it, only in the copies
    /// made by Copy.
    /// </summary>
    private readonly string m_sTemplate = Programs.NewDataDir();

    public PinnedDevice()
    {
        using TrackingServer ts = new();
        Programs.Device(m_sTemplate, AppJobTests.FirstRun);
    }

    /// <summary>
    /// Gives each caller a fresh copy of the template's top-level files, so one test's PIN or
    /// server changes cannot reach another test.
    /// </summary>
    internal string Copy()
    {
        string sDir = Programs.NewDataDir();
        foreach (string sFile in Directory.GetFiles(m_sTemplate))
            File.Copy(sFile, Path.Combine(sDir, Path.GetFileName(sFile)));
        return sDir;
    }
}

[Collection("device")]
public class AppJobTests(PinnedDevice pd)
{
    /// <summary>
    /// Fills the server form with the loopback address and the login alice, secret, 77. Saves it,
    /// then leaves the form with CancelBn.
    /// </summary>
    internal static string[] AddServer(string sName) =>
        ["tap Add New Server", "type ServerNameEntry " + sName, "type ServerAddressEntry 127.0.0.1", "type UserNameEntry alice",
         "type PasswordEntry secret", "type KnownEntry 77", "tap SaveServerBn", "tap CancelBn"];

    /// <summary>
    /// Each PIN character becomes a tap on the button with that text, followed by OK. For example,
    /// Pin("12") gives tap 1, tap 2, tap OK.
    /// </summary>
    internal static string[] Pin(string sPin) => [.. sPin.Select(c => "tap " + c), "tap OK"];

    /// <summary>
    /// The two Pin calls at the end answer the create-PIN page's two prompts: the new PIN, then the
    /// same PIN again.
    /// </summary>
    internal static readonly string[] FirstRun =
        ["tap Accept", "tap Main Menu", "tap Setup Servers", .. AddServer("Alpha"), "back", "back", "tap Alpha", "wait 500", .. Pin("1234"), .. Pin("1234")];

    // What the device printed from the nth such command up to the next command other than "wait".
    private static string After(string sOutput, string sCommand, int nth = 1)
    {
        // Starting at -1 makes the first search begin at 0. Each further pass finds the next echo
        // after the previous one, so nth 2 lands on the second echo.
        int nStart = -1;
        for (int i = 0; i < nth; i++)
            nStart = sOutput.IndexOf("\n> " + sCommand + "\n", nStart + 1);
        Assert.True(nStart >= 0, $"no command {sCommand} #{nth}");
        // Skips echoed wait commands, so the screen printed after the waited-for work still counts
        // for the command before them. The slice stops at the next other command or runs to the
        // end.
        int nEnd = nStart + 1;
        do
            nEnd = sOutput.IndexOf("\n> ", nEnd + 1);
        while (nEnd >= 0 && sOutput[(nEnd + 3)..].StartsWith("wait"));
        return nEnd < 0 ? sOutput[nStart..] : sOutput[nStart..nEnd];
    }

    /// <summary>
    /// Keeps the captions of unnamed buttons only. PrintScreen writes an element's name after
    /// Button when it has one, so "[Button] ", which is 9 characters long, marks an unnamed button.
    /// </summary>
    private static string[] ListedServers(string sScreen) =>
        sScreen.Split('\n').Where(s => s.StartsWith("[Button] ")).Select(s => s[9..]).ToArray();

    [Fact]
    public void FirstStartShowsTheDisclaimerOverConnectToServer()
    {
        // Back on the disclaimer leaves it showing. Accept then moves to the empty server list.
        string s = Programs.Device(Programs.NewDataDir(), "back", "tap Accept");
        Assert.StartsWith("== ValdeLor Disclaimer ==", s);
        Assert.Contains("== ValdeLor Disclaimer ==", After(s, "back"));
        string sList = After(s, "tap Accept");
        Assert.Contains("== Connect to Server ==", sList);
        Assert.Contains("[Label] No servers setup", sList);
        Assert.Contains("[Button BnBottom] Main Menu", sList);
    }

    [Fact]
    public void AcceptedDisclaimerIsRememberedWithItsDate()
    {
        string sDir = Programs.NewDataDir();
        // Two runs share one folder. The second run opens straight on the server list, which shows
        // the acceptance was stored, and the disclaimer then shows today's date as day/month/year.
        Programs.Device(sDir, "tap Accept");
        string s = Programs.Device(sDir, "tap Main Menu", "tap Disclaimer");
        Assert.StartsWith("== Connect to Server ==", s);
        Assert.Contains($"[Button Accept] Accepted by user {DateTime.Now:dd/MM/yyyy}", After(s, "tap Disclaimer"));
    }

    [Fact]
    public void CreatingThePinUnderTheServerListAsksAgainOnMismatch()
    {
        using TrackingServer ts = new();
        // The OK presses go in this order: 1234 is held, 5678 mismatches and resets, 1234 is held
        // again, and the final 1234 matches, creates the PIN and opens the server page.
        string s = Programs.Device(Programs.NewDataDir(),
            ["tap Accept", "tap Main Menu", "tap Setup Servers", .. AddServer("Alpha"), "back", "back", "tap Alpha", "wait 500",
             .. Pin("1234"), .. Pin("5678"), .. Pin("1234"), .. Pin("1234")]);
        Assert.Contains("[Label] Create PIN", After(s, "tap Alpha"));
        Assert.Contains("[Label] The PINs did not match, please start again", After(s, "tap OK", 2));
        Assert.Contains("[Label] Enter the new PIN again", After(s, "tap OK", 3));
        Assert.Contains("== Alpha ==", After(s, "tap OK", 4));
    }

    [Fact]
    public void MainEntryAsksThePinAfterRestartAndResume()
    {
        // The pinned copy opens on the PIN gate. Back is swallowed there, 9999 is refused and 1234
        // reaches the server list. Sleep followed by resume brings the gate back.
        string s = Programs.Device(pd.Copy(), ["back", .. Pin("9999"), .. Pin("1234"), "sleep", "resume", .. Pin("1235")]);
        Assert.StartsWith("== PIN ==", s);
        Assert.Contains("[Label] Enter your PIN", After(s, "back"));
        Assert.Contains("[Label] Incorrect PIN", After(s, "tap OK", 1));
        Assert.Contains("== Connect to Server ==", After(s, "tap OK", 2));
        Assert.Contains("[Label] Enter your PIN", After(s, "resume"));
        Assert.Contains("== Connect to Server ==", After(s, "tap OK", 3));
    }

    [Fact]
    public void ChangingThePinNeedsTheCurrentOneAndLasts()
    {
        string sDir = pd.Copy();
        // The OK presses go in this order: 1234 passes the gate, 1111 is refused as the current
        // PIN, 1234 is accepted, and 4321 twice sets the new PIN, which ends on the main menu.
        string s = Programs.Device(sDir, [.. Pin("1234"), "tap Main Menu", "tap Change PIN", .. Pin("1111"), .. Pin("1234"), .. Pin("4321"), .. Pin("4321")]);
        Assert.Contains("[Label] Enter your current PIN", After(s, "tap Change PIN"));
        Assert.Contains("[Label] Incorrect PIN", After(s, "tap OK", 2));
        Assert.Contains("[Label] Enter a new PIN", After(s, "tap OK", 3));
        Assert.Contains("== MainMenu ==", After(s, "tap OK", 5));
        // The PIN is not kept under a "PIN" key in preferences.json, yet the restart below refuses
        // 1234 and accepts 4321.
        Assert.DoesNotContain("\"PIN\"", File.ReadAllText(Path.Combine(sDir, "preferences.json")));

        string sRestart = Programs.Device(sDir, [.. Pin("1234"), .. Pin("4321")]);
        Assert.Contains("[Label] Incorrect PIN", After(sRestart, "tap OK", 1));
        Assert.Contains("== Connect to Server ==", After(sRestart, "tap OK", 2));
    }

    [Fact]
    public void PinSwitchInUserOptionsNeedsThePin()
    {
        string sDir = pd.Copy();
        // The first toggle opens the PIN check, and Cancel there leaves the switch on. The second
        // toggle, answered with 1234, turns the switch off.
        string s = Programs.Device(sDir, [.. Pin("1234"), "tap Main Menu", "tap User Options", "toggle UsePINMainPage", "tap Cancel", "toggle UsePINMainPage", .. Pin("1234")]);
        Assert.Contains("* notifications cancelled", After(s, "tap User Options"));
        Assert.Contains("[Switch UsePINMainPage] on", After(s, "tap User Options"));
        Assert.Contains("[Label] Enter your PIN", After(s, "toggle UsePINMainPage"));
        Assert.Contains("[Switch UsePINMainPage] on", After(s, "tap Cancel"));
        Assert.Contains("[Switch UsePINMainPage] off", After(s, "tap OK", 2));

        // With the switch off, the next run opens straight on the server list, without the gate.
        string sRestart = Programs.Device(sDir, "tap Main Menu", "tap User Options");
        Assert.StartsWith("== Connect to Server ==", sRestart);
        Assert.Contains("[Switch UsePINMainPage] off", After(sRestart, "tap User Options"));
    }

    [Fact]
    public void ServersAreCheckedListedReorderedAndDeleted()
    {
        string sDir = Programs.NewDataDir();
        // The script opens an empty form, types a blank address, cancels and confirms the discard.
        // It then adds A, B and C, moves C to the first position, and deletes A. Finally it
        // renames B, cancels and confirms the discard.
        string s = Programs.Device(sDir,
            ["tap Accept", "tap Main Menu", "tap Setup Servers", "tap Add New Server", "type ServerAddressEntry", "tap CancelBn", "answer Yes",
             .. AddServer("A"), .. AddServer("B"), .. AddServer("C"),
             "tap C", "pick ListPositionPicker 0", "tap SaveServerBn", "tap CancelBn",
             "tap A", "tap DeleteServerBn", "answer Yes",
             "tap B", "type ServerNameEntry Bee", "tap CancelBn", "answer Yes"]);

        string sEmpty = After(s, "tap Add New Server");
        foreach (string sField in new[] { "Server Name", "User Name", "Password", "Known" })
            Assert.Contains($"[Label] ** {sField} required", sEmpty);
        Assert.Contains("[Button SaveServerBn] Save Server (disabled)", sEmpty);
        Assert.Contains("[Label] ** Server Address required", After(s, "type ServerAddressEntry"));
        Assert.Contains("[Button SaveServerBn] Save Server (disabled)", After(s, "type ServerAddressEntry"));
        Assert.Contains("(alert) Unsaved Changes", After(s, "tap CancelBn", 1));
        // The fourth CancelBn closes C's new form. The first one closed the discarded empty form.
        Assert.Equal(["A", "B", "C"], ListedServers(After(s, "tap CancelBn", 4)));
        // The picker lists 1-based positions, and C, the third server, starts at 3. Picking index
        // 0 puts C first.
        Assert.Contains("[Picker ListPositionPicker] 1 2 3, selected 3", After(s, "tap C"));
        Assert.Equal(["C", "A", "B"], ListedServers(After(s, "tap CancelBn", 5)));
        // The second Yes confirms deleting A. The first one discarded the empty form.
        Assert.Equal(["C", "B"], ListedServers(After(s, "answer Yes", 2)));
        Assert.Contains("[Picker ListPositionPicker] 1 2, selected 2", After(s, "tap B"));
        // The rename is discarded, so the restart below still lists B under its old name.
        Assert.Contains("(alert) Unsaved Changes", After(s, "tap CancelBn", 6));

        string sRestart = Programs.Device(sDir, "tap Main Menu", "tap Setup Servers");
        Assert.Equal(["C", "B"], ListedServers(After(sRestart, "tap Setup Servers")));
    }

    [Fact]
    public void MainMenuOpensItsPagesAndClosesTheApp()
    {
        // The trailing "screen" command shows that the device stopped reading commands once the
        // app closed, because its echo never appears.
        string s = Programs.Device(Programs.NewDataDir(),
            "tap Accept", "tap Main Menu", "tap Goto App Download Page", "tap User Options", "back", "tap Change PIN", "back", "tap Disclaimer", "back", "tap Close App", "screen");
        // The newline after the caption checks that the caption ends exactly there.
        Assert.Contains("[Button AppDownload] Goto App Download Page\n", After(s, "tap Main Menu"));
        Assert.Contains("* browser opened https://downloads.example", After(s, "tap Goto App Download Page"));
        Assert.Contains("== UserOptions ==", After(s, "tap User Options"));
        Assert.Contains("[Label] Change PIN", After(s, "tap Change PIN"));
        Assert.Contains("== ValdeLor Disclaimer ==", After(s, "tap Disclaimer"));
        Assert.Contains("* app closed", After(s, "tap Close App"));
        Assert.DoesNotContain("> screen", s);
    }

    [Fact]
    public void PickingAServerWithNoTrackingServerFailsBackToTheList()
    {
        // No tracking server runs in this test, so the connection fails. OK on the alert returns
        // to the server list.
        string s = Programs.Device(pd.Copy(), [.. Pin("1234"), "tap Alpha", "wait 500", "answer OK"]);
        string sPicked = After(s, "tap Alpha");
        Assert.Contains("* popup opened: Connecting to server / Please wait...", sPicked);
        Assert.Contains("* popup closed", sPicked);
        Assert.Contains("== Alpha ==", sPicked);
        Assert.Contains("(alert) Connection Failed: Connection to the server failed: Could not connect to server [OK]", sPicked);
        Assert.Contains("== Connect to Server ==", After(s, "answer OK"));
    }

    [Fact]
    public void TestConnectionReportsSuccessWrongLoginAndNoServer()
    {
        string sDir = pd.Copy();
        string[] asOpen = [.. Pin("1234"), "tap Main Menu", "tap Setup Servers", "tap Alpha"];
        string s, sLog;
        using (TrackingServer ts = new())
        {
            // With a changed, unsaved password, Test asks about the changed data. No aborts the
            // test. Yes runs it against the server, which refuses the login. Restoring and saving
            // the password then makes the test succeed.
            s = Programs.Device(sDir,
                [.. asOpen, "type PasswordEntry wrong", "tap TestConnectionBn", "answer No", "tap TestConnectionBn", "answer Yes", "wait 500", "answer OK",
                 "type PasswordEntry secret", "tap SaveServerBn", "tap TestConnectionBn", "wait 500", "answer OK"]);
            sLog = ts.Log;
        }
        Assert.Contains("(alert) Data Changed", After(s, "tap TestConnectionBn", 1));
        Assert.DoesNotContain("(alert)", After(s, "answer No"));
        Assert.Contains("(alert) Test Failed: An error occurred during the test: Incorrect login information [OK]", After(s, "answer Yes"));
        Assert.Contains("(alert) Test Successful: The test was successful [OK]", After(s, "tap TestConnectionBn", 3));
        Assert.Contains("[Button TestConnectionBn] Test Successful", After(s, "answer OK", 2));
        // Exactly two test logons reach the server, the refused one and the successful one.
        // Answering No sent none.
        Assert.Equal(2, sLog.Split('\n').Count(l => l.Contains("Logon user=alice Test=True")));
        Assert.Contains("Test=True -> ResponseCode 10", sLog);
        Assert.Contains("Test=True -> ResponseCode 0", sLog);

        // No server runs for this second run. With Known cleared, confirming the test shows no
        // alert at all. With 77 restored, it fails to connect.
        string sNoServer = Programs.Device(sDir, [.. asOpen, "type KnownEntry", "tap TestConnectionBn", "answer Yes", "type KnownEntry 77", "tap TestConnectionBn", "answer Yes", "wait 500"]);
        Assert.DoesNotContain("(alert)", After(sNoServer, "answer Yes", 1));
        Assert.Contains("(alert) Test Failed: An error occurred during the test: Could not connect to server.", After(sNoServer, "answer Yes", 2));
    }

    [Fact]
    public void PickingAServerLogsOnOrShowsTheServersReason()
    {
        string sDir = pd.Copy();
        using (TrackingServer ts = new())
        {
            string s = Programs.Device(sDir, [.. Pin("1234"), "tap Alpha", "wait 500"]);
            string sPicked = After(s, "tap Alpha");
            Assert.Contains("* popup opened: Connecting to server / Please wait...", sPicked);
            Assert.Contains("* popup closed", sPicked);
            Assert.Contains("== Alpha ==", sPicked);
            Assert.DoesNotContain("(alert)", sPicked);
            Assert.Contains("Logon user=alice Test=False -> ResponseCode 0", ts.Log);
        }
        // The users file now holds another password for alice, so the server answers code 10 and
        // the app reports incorrect login.
        using (TrackingServer ts = new(sUsers: "alice changed 77"))
        {
            string s = Programs.Device(sDir, [.. Pin("1234"), "tap Alpha", "wait 500", "answer OK"]);
            Assert.Contains("(alert) Connection Failed: Connection to the server failed: Incorrect login information [OK]", After(s, "tap Alpha"));
            Assert.Contains("== Connect to Server ==", After(s, "answer OK"));
        }
    }

    [Fact]
    public void ConnectionSendsHeartbeatsAndStaysUp()
    {
        using TrackingServer ts = new();
        // Stays connected for seven seconds. The log must show a heartbeat answered after the
        // logon and the disconnect after that heartbeat.
        string s = Programs.Device(pd.Copy(), [.. Pin("1234"), "tap Alpha", "wait 7000", "tap BnNext", "tap Disconnect from server"]);
        string sLog = ts.Log;
        Assert.Contains("== Alpha ==", After(s, "wait 7000"));
        int nHeartbeat = sLog.IndexOf("Heartbeat -> answered");
        Assert.True(nHeartbeat > sLog.IndexOf("Test=False -> ResponseCode 0"), sLog);
        Assert.True(sLog.IndexOf("disconnected") > nHeartbeat, sLog);
    }

    [Fact]
    public void MainPageButtonsSwitchRowsOpenMainMenuAndDisconnect()
    {
        using TrackingServer ts = new();
        // The first BnNext shows row B and the second shows row A again. The third BnNext leaves
        // the Main Menu and Disconnect entries that are tapped later.
        string s = Programs.Device(pd.Copy(),
            [.. Pin("1234"), "tap Alpha", "wait 500", "tap BnNext", "tap BnNext", "tap BnNext", "tap Main Menu", "back", "tap Disconnect from server", "tap Alpha", "wait 500"]);
        Assert.Contains("[Label] Option 4A", After(s, "tap Alpha"));
        Assert.DoesNotContain("(disabled)", After(s, "tap Alpha"));
        string sRowB = After(s, "tap BnNext", 1);
        Assert.All(new[] { "[Label] Option 1B", "[Label] Disconnect from server", "[Label] Main Menu" }, sLabel => Assert.Contains(sLabel, sRowB));
        Assert.DoesNotContain("Option 4", sRowB);
        Assert.Contains("[Label] Option 1A", After(s, "tap BnNext", 2));
        Assert.Contains("== MainMenu ==", After(s, "tap Main Menu"));
        Assert.Contains("== Connect to Server ==", After(s, "tap Disconnect from server"));
        string[] asLog = ts.Log.Split('\n');
        // The first closed connection must come before the last non-test logon, so choosing Alpha
        // again after Disconnect opened a new session.
        int nClosed = Array.FindIndex(asLog, l => l.EndsWith(" disconnected"));
        Assert.True(nClosed > 0 && Array.FindLastIndex(asLog, l => l.Contains("Test=False")) > nClosed, string.Join("\n", asLog));
    }

    [Fact]
    public void HomeButtonMovesTheMapAndHoldingItSetsHome()
    {
        using TrackingServer ts = new();
        string sDir = pd.Copy();
        // Map sets an arbitrary view, and tapping BnHome moves to a fixed home view. Holding
        // BnHome on another view offers to save that view as home. The restart then opens on the
        // saved view.
        string s = Programs.Device(sDir, [.. Pin("1234"), "tap Alpha", "wait 500", "map 1 2 3", "tap BnHome", "map -33.86 151.2 10", "hold BnHome", "answer Yes"]);
        Assert.Contains("[Map MyMap] -25.2744 133.7751 2100 km", After(s, "tap BnHome"));
        Assert.Contains("(alert) Set Home: Set Home location to current view? [Yes/No]", After(s, "hold BnHome"));

        string sRestart = Programs.Device(sDir, [.. Pin("1234"), "tap Alpha", "wait 500"]);
        Assert.Contains("[Map MyMap] -33.86 151.2 10 km", After(sRestart, "tap Alpha"));
    }
}
