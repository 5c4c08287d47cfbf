/*
 * Edits the persisted Config in a settings window. The constructor loads Config, applies its
 * language, fills the controls, and writes localized text into every label. The sync mode combo
 * indices 0, 1 and 2 stand for webdav, cloud and synology in LoadSettings, UpdateConfigPanels,
 * SaveButton_Click and TestConnection_Click alike, so the XAML item order and these four must stay
 * in step. Saving copies the fields back to Config and writes them out; testing builds a provider
 * from the current, unsaved field values.
 */
using System;
using System.Windows;
using CopySync.Models;
using CopySync.Sync;
using CopySync.Utils;

namespace CopySync;

public partial class MainWindow : Window
{
    /// <summary>
    /// Changed only in SaveButton_Click; closing without saving leaves the file untouched.
    /// </summary>
    private Config _config;

    public MainWindow()
    {
        // Must run first, because every named control used below is created here.
        InitializeComponent();
        _config = Config.Load();
        // Sets the language before UpdateUI so the labels come out localized.
        LanguageManager.SetLanguage(_config.language);
        LoadSettings();
        UpdateUI();
    }

    /// <summary>
    /// Also re-run whenever the language combo changes, so the window switches language without
    /// reopening.
    /// </summary>
    private void UpdateUI()
    {
        SettingsHeader.Text = LanguageManager.Get("SettingsTitle");
        SettingsSubHeader.Text = LanguageManager.Get("NextGen");
        SyncTabItem.Header = LanguageManager.Get("SyncTab");
        SyncMethodLabel.Text = LanguageManager.Get("SyncMethod");
        WebDavUrlLabel.Text = LanguageManager.Get("WebDAVUrl");
        UsernameLabel.Text = LanguageManager.Get("Username");
        PasswordLabel.Text = LanguageManager.Get("Password");
        CloudKeyLabel.Text = LanguageManager.Get("CloudKey");
        GetCloudKeyButton.Content = LanguageManager.Get("GetCloudKey");
        SynoAddressLabel.Text = LanguageManager.Get("SynoAddress");
        DeviceInfoLabel.Text = LanguageManager.Get("DeviceInfo");
        DeviceNameLabel.Text = LanguageManager.Get("DeviceName");
        SyncIntervalLabel.Text = LanguageManager.Get("SyncInterval");
        AutoSyncCheck.Content = LanguageManager.Get("AutoSync");
        
        AdvancedTabItem.Header = LanguageManager.Get("AdvancedTab");
        MinLengthLabel.Text = LanguageManager.Get("MinLength");
        HistoryLimitLabel.Text = LanguageManager.Get("HistoryLimit");
        LanguageLabel.Text = LanguageManager.Get("Language");
        OptimizeLabel.Text = LanguageManager.Get("OptimizeLabel");
        
        AboutTabItem.Header = LanguageManager.Get("AboutTab");
        FeaturesLabel.Text = LanguageManager.Get("Features");
        BuyMeACoffeeButton.Content = LanguageManager.Get("BuyMeCoffee");
        TestConnectionButton.Content = LanguageManager.Get("TestConnection");
        SaveCloseButton.Content = LanguageManager.Get("SaveClose");

        // Update ComboBox Items
        ((System.Windows.Controls.ComboBoxItem)SyncModeCombo.Items[0]).Content = LanguageManager.Get("WebDAV");
        ((System.Windows.Controls.ComboBoxItem)SyncModeCombo.Items[1]).Content = LanguageManager.Get("Cloud");
        ((System.Windows.Controls.ComboBoxItem)SyncModeCombo.Items[2]).Content = LanguageManager.Get("Synology");
    }

    private void LoadSettings()
    {
        DeviceNameText.Text = _config.device_name;
        SyncIntervalText.Text = _config.sync_interval.ToString();
        AutoSyncCheck.IsChecked = _config.auto_sync;
        MinLengthText.Text = _config.min_length.ToString();
        HistoryLimitText.Text = _config.history_limit.ToString();
        
        WebDavUrlText.Text = _config.webdav_url;
        UsernameText.Text = _config.username;
        // Config holds a single username and password pair, so the same values fill both the
        // WebDAV and the Synology fields.
        PasswordText.Password = _config.GetPassword();
        CloudKeyText.Text = _config.cloud_key;
        SynoHostText.Text = _config.synology_host;
        SynoUserText.Text = _config.username; 
        SynoPassText.Password = _config.GetPassword();
        
        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        VersionText.Text = $"Version {version?.Major}.{version?.Minor}.{version?.Build} Stable";

        // Matches without regard to case; an unknown mode leaves the combo's selection as the XAML
        // set it.
        switch (_config.sync_mode.ToLower())
        {
            case "webdav": SyncModeCombo.SelectedIndex = 0; break;
            case "cloud": SyncModeCombo.SelectedIndex = 1; break;
            case "synology": SyncModeCombo.SelectedIndex = 2; break;
        }

        // Language Selection
        foreach (System.Windows.Controls.ComboBoxItem item in LanguageCombo.Items)
        {
            if (item.Tag.ToString() == _config.language)
            {
                LanguageCombo.SelectedItem = item;
                break;
            }
        }
        // Subscribed only after the initial selection, so pre-selecting the saved language does
        // not fire the handler.
        LanguageCombo.SelectionChanged += LanguageCombo_SelectionChanged;

        UpdateConfigPanels();
    }

    private void LanguageCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (LanguageCombo.SelectedItem is System.Windows.Controls.ComboBoxItem item)
        {
            LanguageManager.SetLanguage(item.Tag.ToString()!);
            UpdateUI();
        }
    }

    private void SyncModeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        UpdateConfigPanels();
    }

    private void UpdateConfigPanels()
    {
        // Selection changes can fire while InitializeComponent is still running, before the panels
        // exist.
        if (WebDAVConfigPanel == null) return;

        WebDAVConfigPanel.Visibility = Visibility.Collapsed;
        CloudConfigPanel.Visibility = Visibility.Collapsed;
        SynologyConfigPanel.Visibility = Visibility.Collapsed;

        // An index outside 0 to 2 leaves all three panels collapsed.
        switch (SyncModeCombo.SelectedIndex)
        {
            case 0: WebDAVConfigPanel.Visibility = Visibility.Visible; break;
            case 1: CloudConfigPanel.Visibility = Visibility.Visible; break;
            case 2: SynologyConfigPanel.Visibility = Visibility.Visible; break;
        }
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        _config.device_name = DeviceNameText.Text;
        // Text that fails to parse keeps the previous value: "abc" leaves sync_interval unchanged.
        if (int.TryParse(SyncIntervalText.Text, out int interval)) _config.sync_interval = interval;
        if (int.TryParse(MinLengthText.Text, out int minLen)) _config.min_length = minLen;
        if (int.TryParse(HistoryLimitText.Text, out int limit)) _config.history_limit = limit;
        // An indeterminate checkbox (null) counts as auto sync on.
        _config.auto_sync = AutoSyncCheck.IsChecked ?? true;
        
        var modes = new[] { "webdav", "cloud", "synology" };
        _config.sync_mode = modes[SyncModeCombo.SelectedIndex];
        _config.webdav_url = WebDavUrlText.Text;
        _config.cloud_key = CloudKeyText.Text;
        // use_cloud is derived from the mode and is true only for "cloud".
        _config.use_cloud = (_config.sync_mode == "cloud");
        _config.synology_host = SynoHostText.Text;
        
        // Credentials come only from the active mode's panel. In cloud mode the stored username
        // and password stay unchanged.
        if (_config.sync_mode == "synology")
        {
            _config.username = SynoUserText.Text;
            _config.SetPassword(SynoPassText.Password);
        }
        else if (_config.sync_mode == "webdav")
        {
            _config.username = UsernameText.Text;
            _config.SetPassword(PasswordText.Password);
        }

        if (LanguageCombo.SelectedItem is System.Windows.Controls.ComboBoxItem langItem)
        {
            _config.language = langItem.Tag.ToString()!;
        }

        // The window closes only when Save reports success; on failure it stays open with the
        // edits intact.
        if (_config.Save())
        {
            MessageBox.Show(LanguageManager.Get("SettingsSaved"), LanguageManager.Get("Success"), MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }
        else
        {
            MessageBox.Show(LanguageManager.Get("SettingsFailed"), LanguageManager.Get("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Disables the button while testing so a second test cannot start mid-run. A DownloadAsync
    /// call that returns without throwing counts as a successful connection.
    /// </summary>
    private async void TestConnection_Click(object sender, RoutedEventArgs e)
    {
        var btn = (System.Windows.Controls.Button)sender;
        btn.IsEnabled = false;
        btn.Content = "Testing...";

        try
        {
            ISyncProvider? provider = null;
            switch (SyncModeCombo.SelectedIndex)
            {
                case 0: provider = new WebDAVClient(WebDavUrlText.Text, UsernameText.Text, PasswordText.Password); break;
                // The cloud endpoint comes from the saved Config, and the key comes from the text
                // field.
                case 1: provider = new CloudSyncProvider(_config.cloud_api_url, CloudKeyText.Text); break;
                case 2: provider = new SynologySyncProvider(SynoHostText.Text, SynoUserText.Text, SynoPassText.Password); break;
            }

            if (provider != null)
            {
                await provider.DownloadAsync();
                MessageBox.Show(LanguageManager.Get("ConnSuccess", provider.Name), LanguageManager.Get("Success"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(LanguageManager.Get("ConnFailed", ex.Message), LanguageManager.Get("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Runs on success and failure alike, restoring the button with localized text.
            btn.IsEnabled = true;
            btn.Content = LanguageManager.Get("TestConnection");
        }
    }

    private void BuyMeACoffee_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute lets the shell open the address in the default browser.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://buymeacoffee.com/clipdev") { UseShellExecute = true });
    }

    private void GetCloudKey_Click(object sender, RoutedEventArgs e)
    {
        // Opens the configured cloud_api_url through the shell's default handler.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_config.cloud_api_url) { UseShellExecute = true });
    }
}
