/*
 * Holds app-wide view-model state and stores it in MAUI Preferences and SecureStorage. The
 * constructor loads the device identifier, the disclaimer time, the PIN setting, the PIN and the
 * server list. The PIN setter and the Save methods write values back. SaveServerData writes only
 * while ServerDataChanged is set and clears it afterwards, so callers raise that flag first. Every
 * method discards exceptions, and each async SecureStorage call is waited on for at most one
 * second.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using ValdeLor.Source;

namespace ValdeLor.Models;

public partial class GlobalDataVM : ObservableObject
{
    #region DataMembers

    /// <summary>
    /// Gates SaveServerData. The PIN setter raises it, and so does LoadServerData when a PIN is
    /// still found in Preferences.
    /// </summary>
    [ObservableProperty]
    private bool m_ServerDataChanged;

    [ObservableProperty]
    private bool m_IsRENRONOR;

    internal bool IsActive { get; set; }
    internal bool ReturningFromInactive { get; set; }
    internal bool DisclaimerBeingShown { get; set; }
    public bool IsAndroid => Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.Android;

    internal DateTime DisclaimerAccepted { get; set; } = DateTime.MinValue;

    internal bool UsePINMainPage { get; set; } = true; // Default to true for new users. We expect them to disable this if they prefer not to use it.

    private int m_nPIN = 1;

    internal int PIN
    {
        get => m_nPIN;
        // The flag is raised before saving because SaveServerData does nothing while it is false.
        set
        {
            m_nPIN = value;
            ServerDataChanged = true;
            SaveServerData();
        }
    }
    /// <summary>
    /// Replaces the last digit with the next one, wrapping 9 to 0: 1234 gives 1230 + 5 = 1235, and
    /// 1239 gives 1230 + 0 = 1230. For -1, integer division and remainder give 0 + ((-1 + 1) % 10)
    /// = 0.
    /// </summary>
    internal int DuressPIN => ((m_nPIN / 10) * 10) + (((m_nPIN % 10) + 1) % 10);

    internal bool PINEntered { get; set; }
    internal bool PINBeingEntered { get; set; }
    internal bool PINChecked { get; set; }

    [ObservableProperty]
    internal string m_Version;

    [ObservableProperty]
    string m_PINTypeMessage1 = string.Empty;

    [ObservableProperty]
    string m_PINTypeMessage2 = string.Empty;

    [ObservableProperty]
    string m_PINDisplay = string.Empty;

    [ObservableProperty]
    string m_PINTitle = string.Empty;

    [ObservableProperty]
    double m_UsableRowHeight = 200;

    [ObservableProperty]
    double m_UsableRowWidth = 200;

    [ObservableProperty]
    string m_LayoutBoundsMain = "0,0,20,20";

    [ObservableProperty]
    string m_LayoutBoundsLogo = "21,0,20,20";

    #endregion DataMembers

    #region ServerData

    [ObservableProperty]
    ObservableCollection<ServerEntry> m_ServerList = new();

    [ObservableProperty]
    string m_ServerListDebug = "Debug";

    /// <summary>
    /// Stays empty until LoadServerData reads or creates an identifier.
    /// </summary>
    private Guid m_guidDevice = Guid.Empty;

    #endregion ServerData

    public GlobalDataVM()
    {
        // If loading throws partway, fields not yet loaded keep their initial values, such as PIN
        // 1 and an empty server list.
        try {
            LoadServerData();
        } catch (Exception) {
        }
    }

    internal void SaveServerList()
    {
        try {
            string strServerList = JsonSerializer.Serialize(ServerList);
            Microsoft.Maui.Storage.Preferences.Set(nameof(ServerList), strServerList);
        } catch (Exception) {
        }
    }

    internal void SaveServerData()
    {
        try {
            if (ServerDataChanged) {
                // Wait(1000) blocks for up to one second and then moves on, whether or not the
                // write finished. The Preferences copy of the PIN is then removed.
                Task taskSetPIN = Microsoft.Maui.Storage.SecureStorage.SetAsync(nameof(PIN), PIN.ToString());
                _ = taskSetPIN.Wait(1000);
                Microsoft.Maui.Storage.Preferences.Remove(nameof(PIN));

                SaveServerList();

                // This line is skipped when an earlier step throws, so the flag stays set and a
                // later call writes again.
                ServerDataChanged = false;
            }
        } catch (Exception) {
        }
    }

    internal void LoadServerData()
    {
        try {
            // Load DeviceGUID from SecureStorage
            string? strDeviceGUIDFromSecureStorage = null;
            Task<string?> taskDeviceGUID = Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("DeviceGUID");
            _ = taskDeviceGUID.Wait(1000);
            if (taskDeviceGUID.IsCompletedSuccessfully) {
                strDeviceGUIDFromSecureStorage = taskDeviceGUID.Result;
            }

            // A parseable Preferences value takes precedence. The SecureStorage value is used only
            // when Preferences have no key, and it is then copied into Preferences.
            if (Microsoft.Maui.Storage.Preferences.ContainsKey("DeviceGUID")) {
                if (Guid.TryParse(Microsoft.Maui.Storage.Preferences.Get("DeviceGUID", string.Empty), out Guid guidDevice)) {
                    m_guidDevice = guidDevice;
                }
            } else if (string.IsNullOrWhiteSpace(strDeviceGUIDFromSecureStorage) == false) {
                if (Guid.TryParse(strDeviceGUIDFromSecureStorage, out Guid guidDeviceFromSecureStorage)) {
                    m_guidDevice = guidDeviceFromSecureStorage;
                    Microsoft.Maui.Storage.Preferences.Set("DeviceGUID", m_guidDevice.ToString());
                }
            }

            // This is reached when neither store gave a parseable identifier, so a new one is
            // created.
            if (m_guidDevice == Guid.Empty) {
                m_guidDevice = Guid.NewGuid();
                Microsoft.Maui.Storage.Preferences.Set("DeviceGUID", m_guidDevice.ToString());
            }

            // The identifier is written to SecureStorage only when SecureStorage held nothing
            // there. An existing secure value is therefore kept even when Preferences hold a
            // different one.
            if (string.IsNullOrWhiteSpace(strDeviceGUIDFromSecureStorage)) {
                Task taskSetDeviceGUID = Microsoft.Maui.Storage.SecureStorage.SetAsync("DeviceGUID", m_guidDevice.ToString());
                _ = taskSetDeviceGUID.Wait(1000);
            }

            // Load when DisclaimerAccepted from Preferences
            DisclaimerAccepted = Microsoft.Maui.Storage.Preferences.Get(nameof(DisclaimerAccepted), DateTime.MinValue);

            UsePINMainPage = Microsoft.Maui.Storage.Preferences.Get(nameof(UsePINMainPage), true); // Default to true for new users. We expect them to disable this if they prefer not to use it.
            Task<string?> taskPIN = Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(nameof(PIN));
            _ = taskPIN.Wait(1000);
            string? strPIN = taskPIN.IsCompletedSuccessfully ? taskPIN.Result : null;
            // The SecureStorage value wins. If that value is missing or the read did not finish in
            // time, the Preferences entry is used, and an absent or unparsable value ends as -1.
            if (!int.TryParse(strPIN ?? Microsoft.Maui.Storage.Preferences.Get(nameof(PIN), "-1"), out m_nPIN)) {
                m_nPIN = -1; // Default to not force PIN if the setting is corrupted or missing.
            }

            // Load ServerList from Preferences
            string strServerList = Microsoft.Maui.Storage.Preferences.Get(nameof(ServerList), string.Empty);
            if (!string.IsNullOrWhiteSpace(strServerList)) {
                // Malformed JSON throws into the outer catch, which also skips the PIN move below.
                List<ServerEntry>? prefs = JsonSerializer.Deserialize<List<ServerEntry>>(strServerList);
                if (prefs != null) {
                    ServerList = new ObservableCollection<ServerEntry>(prefs);
                }
            }

            // A PIN still kept in Preferences is moved. Raising the flag makes SaveServerData
            // write the PIN to SecureStorage, remove the Preferences key and save the server list
            // again.
            if (Microsoft.Maui.Storage.Preferences.ContainsKey(nameof(PIN))) {
                ServerDataChanged = true;
                SaveServerData();
            }
        } catch (Exception) {
        }
    }

    /// <summary>
    /// Only the stored copies are removed, and the in-memory values stay as they are. The
    /// DeviceGUID entry in SecureStorage is not removed, so a later LoadServerData brings back the
    /// same identifier.
    /// </summary>
    internal void DeleteServerData()
    {
        try {
            Microsoft.Maui.Storage.Preferences.Remove("DeviceGUID");
            Microsoft.Maui.Storage.Preferences.Remove(nameof(DisclaimerAccepted));
            Microsoft.Maui.Storage.Preferences.Remove(nameof(UsePINMainPage));
            Microsoft.Maui.Storage.Preferences.Remove(nameof(PIN));
            Microsoft.Maui.Storage.SecureStorage.Remove(nameof(PIN));
            Microsoft.Maui.Storage.Preferences.Remove(nameof(ServerList));
        } catch (Exception) {
        }
    }

    internal void SaveUsePINMainPage(bool bIsToggled)
    {
        try {
            UsePINMainPage = bIsToggled;
            Microsoft.Maui.Storage.Preferences.Set(nameof(UsePINMainPage), UsePINMainPage);
            // These are plain properties rather than generated ones, so bindings learn of the
            // change only through this explicit notification.
            OnPropertyChanged(nameof(UsePINMainPage));
        } catch (Exception) {
        }
    }

    internal void SetUsableHeight()
    {
        try {
            double dblTotalHeight = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Height;
            // The row height is the display height minus 65, so a display 2400 high gives 2335.
            // The width is the full display width.
            UsableRowHeight = dblTotalHeight - (65);

            UsableRowWidth = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Width;
        } catch (Exception) {
        }
    }

    internal void SaveDisclaimerAccepted(DateTime dtAccepted)
    {
        try {
            DisclaimerAccepted = dtAccepted;
            Microsoft.Maui.Storage.Preferences.Set(nameof(DisclaimerAccepted), DisclaimerAccepted);
            OnPropertyChanged(nameof(DisclaimerAccepted));
        } catch (Exception) {
        }
    }
}
