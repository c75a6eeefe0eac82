// Stands in for the Android device: starts the app as Android does, prints the top page as text and takes a person's touches as typed commands.
using System.Globalization;
using System.Reflection;
using Android.App;
using Android.Runtime;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Maps;

Dispatcher.Main.Attach();
Type[] atApp = typeof(ValdeLor.MainPage).Assembly.GetTypes();
MauiApplication maApplication = (MauiApplication)Activator.CreateInstance(atApp.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null), IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!;
maApplication.OnCreate();
MauiAppCompatActivity maActivity = (MauiAppCompatActivity)Activator.CreateInstance(atApp.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true))!;
maActivity.OnCreate(null);
// Queued UI work runs only here and after each command, until the queue has been quiet. On a
// device the UI loop runs all the time, so timers would also fire between a person's touches.
Dispatcher.Main.RunUntilIdle(0);
PrintScreen();

string? sLine;
while (!Screen.Quit && (sLine = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + sLine);
    try
    {
        Execute(sLine.Trim());
    }
    catch (Exception ex)
    {
        Console.WriteLine("! " + ex.Message);
    }
    Dispatcher.Main.RunUntilIdle(0);
    if (!Screen.Quit)
        PrintScreen();
}

void Execute(string sCommand)
{
    string[] asWords = sCommand.Split(' ', 2);
    string sArg = asWords.Length > 1 ? asWords[1] : string.Empty;
    switch (asWords[0])
    {
        case "":
        case "screen":
            return;
        case "answer":
            if (!Screen.Answer(sArg))
                Console.WriteLine("! no alert with the button " + sArg);
            return;
        case "wait":
            Dispatcher.Main.RunUntilIdle(int.Parse(sArg));
            return;
        case "sleep":
            // Sleep calls only OnStop, and resume calls only OnRestart. Android itself also calls
            // OnPause before OnStop, and OnStart and OnResume after OnRestart.
            maActivity.OnStop();
            return;
        case "resume":
            maActivity.OnRestart();
            return;
        case "quit":
            Screen.Quit = true;
            return;
    }

    if (Screen.Alerts.Count > 0 || Screen.Popups.Count > 0)
    {
        Console.WriteLine("! the screen is covered by an alert or popup");
        return;
    }

    Page pTop = TopPage();
    if (asWords[0] == "back")
    {
        if (!pTop.SendBackButtonPressed())
            pTop.m_npOwner?.Pop();
        return;
    }
    if (asWords[0] == "map")
    {
        double[] adValues = sArg.Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        Visible(pTop).OfType<Map>().First().VisibleRegion = MapSpan.FromCenterAndRadius(new Location(adValues[0], adValues[1]), Distance.FromKilometers(adValues[2]));
        return;
    }

    string[] asTarget = sArg.Split(' ', 2);
    Element? eTarget = asWords[0] == "tap" ? Visible(pTop).FirstOrDefault(e => e.m_sName == sArg || (TextOf(e) is { } s && Flat(s) == sArg))
        : Visible(pTop).FirstOrDefault(e => e.m_sName == asTarget[0]);
    if (eTarget == null || eTarget is VisualElement { IsEnabled: false })
    {
        Console.WriteLine("! nothing enabled to " + sCommand);
        return;
    }
    switch (asWords[0], eTarget)
    {
        case ("tap", Button b):
            b.SendPressed();
            b.SendReleased();
            b.SendClicked();
            break;
        case ("tap", View v):
            v.GestureRecognizers.ForEach(g => g.SendTapped(v));
            break;
        case ("hold", Button b):
            b.SendPressed();
            Dispatcher.Main.RunUntilIdle(1600);
            b.SendReleased();
            b.SendClicked();
            break;
        case ("type", Entry en):
            en.Text = asTarget.Length > 1 ? asTarget[1] : string.Empty;
            break;
        case ("pick", Picker pk):
            pk.SelectedIndex = int.Parse(asTarget[1]);
            break;
        case ("toggle", Switch sw):
            sw.IsToggled = !sw.IsToggled;
            break;
        default:
            Console.WriteLine("! unknown command " + sCommand);
            break;
    }
}

Page TopPage() => ((NavigationPage)Application.Current!.m_wWindow!.Page).CurrentPage;

IEnumerable<Element> Visible(Element e)
{
    if (e is VisualElement { IsVisible: false })
        yield break;
    yield return e;
    foreach (Element eChild in e.LogicalChildren)
    {
        foreach (Element eVisible in Visible(eChild))
            yield return eVisible;
    }
}

string? TextOf(Element e) => e switch
{
    Button b => b.Text,
    Label l => l.Text,
    _ => null,
};

string Flat(string s) => s.Replace("\r", string.Empty).Replace('\n', ' ');

void PrintScreen()
{
    Page pTop = TopPage();
    Console.WriteLine($"== {pTop.Title} ==");
    foreach (Element e in Visible(pTop))
    {
        string sName = e.m_sName == null ? string.Empty : " " + e.m_sName;
        string? sShown = e switch
        {
            Button b when b.Text.Length > 0 || e.m_sName != null => $"[Button{sName}] {Flat(b.Text)}",
            Label l when l.Text.Length > 0 => $"[Label] {Flat(l.Text)}",
            Entry en => $"[Entry{sName}] \"{(en.IsPassword ? new string('*', en.Text.Length) : en.Text)}\"",
            Picker pk => $"[Picker{sName}] {string.Join(" ", pk.Items)}, selected {(pk.SelectedIndex >= 0 ? pk.Items[pk.SelectedIndex] : "none")}",
            Switch sw => $"[Switch{sName}] {(sw.IsToggled ? "on" : "off")}",
            Map m when m.VisibleRegion is { } ms => FormattableString.Invariant($"[Map{sName}] {ms.Center.Latitude} {ms.Center.Longitude} {ms.Radius.Meters / 1000} km"),
            _ => null,
        };
        if (sShown != null)
            Console.WriteLine(sShown + (e is VisualElement { IsEnabled: false } ? " (disabled)" : string.Empty));
    }
    foreach (Popup pu in Screen.Popups)
        Console.WriteLine("(popup) " + string.Join(" / ", Visible(pu).OfType<Label>().Select(l => Flat(l.Text))));
    foreach (var a in Screen.Alerts)
        Console.WriteLine($"(alert) {a.Title}: {Flat(a.Message)} [{string.Join("/", a.Buttons)}]");
}
