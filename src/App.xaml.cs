/*
 * Runs the app from the system tray. On startup it takes a named mutex, so a second launch shows a
 * message and shuts down. It then loads Config and builds the ClipboardStore, SyncManager, tray
 * icon with its dark context menu, and history window, and hooks the clipboard monitor and a
 * dispatcher timer. Clipboard text that passes the minimum length goes into the store, refreshes a
 * visible history window and, with auto sync on, starts a sync. Timer ticks, menu clicks, pin
 * toggles and clipboard changes all sync through SyncNowAsync, which reports its status in the
 * tray tooltip.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using CopySync.Models;
using CopySync.Sync;
using CopySync.Utils;
using CopySync.UI;

namespace CopySync;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// The null! fields are assigned in Application_Startup after the mutex check, and every
    /// handler relies on that having run.
    /// </summary>
    private NotifyIcon _notifyIcon = null!;
    private SyncManager _syncManager = null!;
    private ClipboardStore _store = null!;
    /// <summary>
    /// Nullable because ToggleHistoryWindow recreates the window and its PinToggled hookup if it is
    /// missing.
    /// </summary>
    private HistoryWindow? _historyWindow;
    private System.Windows.Threading.DispatcherTimer? _syncTimer;
    /// <summary>
    /// Kept in a field for the app's lifetime, so the named mutex stays owned while this instance
    /// runs.
    /// </summary>
    private Mutex? _instanceMutex;

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        // Enable modern TLS
        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

        // Single instance check
        _instanceMutex = new Mutex(true, "CopySync_SingleInstance", out bool createdNew);
        // createdNew is false when another process already owns the mutex name, so this instance
        // exits before creating any tray icon or monitor.
        if (!createdNew)
        {
            System.Windows.MessageBox.Show("CopySync is already running.");
            Shutdown();
            return;
        }

        // Config is read once here, but the handlers below reload it from disk, so saved settings
        // apply without a restart.
        var config = Config.Load();
        _store = new ClipboardStore(config.history_limit);
        LanguageManager.SetLanguage(config.language);
        _syncManager = new SyncManager(_store);

        // Setup System Tray
        _notifyIcon = new NotifyIcon();
        _notifyIcon.Icon = LoadAppIcon();
        _notifyIcon.Text = "CopySync - Click to open history";
        _notifyIcon.Visible = true;
        
        _notifyIcon.Click += NotifyIcon_Click;
        CreateContextMenu();

        // Create window
        _historyWindow = new HistoryWindow(_store);
        // A pin change in the history window triggers a sync so the pinned state reaches the other
        // devices.
        _historyWindow.PinToggled += async (s, args) => await SyncNowAsync();

        // Start clipboard monitor
        ClipboardMonitor.Start();
        ClipboardMonitor.ClipboardChanged += OnClipboardChanged;

        // Initialize sync timer
        _syncTimer = new System.Windows.Threading.DispatcherTimer();
        // sync_interval is in seconds: 30 gives a tick every 30 seconds. The timer is created even
        // when auto_sync is off, so ShowSettings can start it later.
        _syncTimer.Interval = TimeSpan.FromSeconds(config.sync_interval);
        // DispatcherTimer ticks on the UI thread, so SyncNowAsync updates the tray tooltip from
        // that thread.
        _syncTimer.Tick += async (s, e) => await SyncNowAsync();
        if (config.auto_sync)
        {
            _syncTimer.Start();
        }
    }

    /// <summary>
    /// Tries the WPF resource stream first, then a manifest resource, and falls back to the stock
    /// application icon if neither yields a bitmap.
    /// </summary>
    private System.Drawing.Icon LoadAppIcon()
    {
        try
        {
            // Try loading as pack URI first
            var uri = new Uri("pack://application:,,,/Resources/AppIcon.png");
            
            // Method 1: WPF resource stream
            try
            {
                var resourceInfo = System.Windows.Application.GetResourceStream(uri);
                if (resourceInfo != null)
                {
                    using (var bitmap = new Bitmap(resourceInfo.Stream))
                    {
                        // The icon wraps the HICON made from the bitmap; disposing the bitmap
                        // afterwards does not affect that handle.
                        return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
                    }
                }
            }
            catch { }

            // Method 2: Embedded resource fallback
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Matching by suffix accepts any prefix on the manifest resource name; the first match
            // wins.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AppIcon.png"));
            if (resourceName != null)
            {
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        using (var bitmap = new Bitmap(stream))
                        {
                            return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Icon loading failed: {ex.Message}");
        }

        return SystemIcons.Application;
    }

    /// <summary>
    /// Click also fires for the right button, which opens the context menu, so only the left button
    /// is acted on.
    /// </summary>
    private void NotifyIcon_Click(object? sender, EventArgs e)
    {
        // Only a left click toggles the history window
        if (e is MouseEventArgs me && me.Button == MouseButtons.Left)
        {
            ToggleHistoryWindow();
        }
    }

    private void ToggleHistoryWindow()
    {
        if (_historyWindow == null)
        {
            _historyWindow = new HistoryWindow(_store);
            _historyWindow.PinToggled += async (s, args) => await SyncNowAsync();
        }

        if (_historyWindow.IsVisible)
        {
            _historyWindow.Hide();
        }
        else
        {
            // The list is refreshed before showing, because syncs skip refreshing a hidden window.
            _historyWindow.RefreshList();
            
            // Position near tray
            var workArea = System.Windows.SystemParameters.WorkArea;
            
            // Places the window 10 units in from the bottom-right of the work area. With a right
            // edge of 1920 and a width of 400, Left is 1510.
            _historyWindow.Left = workArea.Right - _historyWindow.Width - 10;
            _historyWindow.Top = workArea.Bottom - _historyWindow.Height - 10;
            
            _historyWindow.Show();
            _historyWindow.Activate();
        }
    }

    /// <summary>
    /// Each menu item calls back into App methods, and the dark renderer takes its colours from
    /// DarkColorTable.
    /// </summary>
    private void CreateContextMenu()
    {
        _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
        _notifyIcon.ContextMenuStrip.BackColor = Color.FromArgb(30, 30, 30);
        _notifyIcon.ContextMenuStrip.ForeColor = Color.White;
        _notifyIcon.ContextMenuStrip.Renderer = new ToolStripProfessionalRenderer(new DarkColorTable());

        _notifyIcon.ContextMenuStrip.Items.Add("📋 Clipboard History", null, (s, e) => ToggleHistoryWindow());
        _notifyIcon.ContextMenuStrip.Items.Add("🔄 Sync Now", null, async (s, e) => await SyncNowAsync());
        _notifyIcon.ContextMenuStrip.Items.Add("⚙️ Settings", null, (s, e) => ShowSettings());
        _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
        _notifyIcon.ContextMenuStrip.Items.Add("❌ Exit", null, (s, e) => ExitApp());
    }

    /// <summary>
    /// Catches every exception so that async event lambdas and the fire-and-forget call in
    /// OnClipboardChanged never throw. The tooltip shows Syncing, then either Synced or Sync
    /// failed.
    /// </summary>
    private async Task SyncNowAsync()
    {
        try
        {
            _notifyIcon.Text = "CopySync - Syncing...";
            await _syncManager.SyncAsync();
            _notifyIcon.Text = "CopySync - Synced ✓";
            
            if (_historyWindow != null && _historyWindow.IsVisible)
            {
                _historyWindow.RefreshList();
            }
        }
        catch (Exception ex)
        {
            _notifyIcon.Text = "CopySync - Sync failed";
            Console.WriteLine($"Periodic sync failed: {ex.Message}");
        }
    }

    private void ShowSettings()
    {
        var settingsWindow = new MainWindow();
        // Runs however the window closes, saved or not, and rebuilds providers and the timer from
        // whatever Config is on disk.
        settingsWindow.Closed += (s, e) => {
            _syncManager.RefreshProviders();
            // Refresh timer
            var config = Config.Load();
            _syncTimer.Interval = TimeSpan.FromSeconds(config.sync_interval);
            if (config.auto_sync)
            {
                _syncTimer.Start();
            }
            else
            {
                _syncTimer.Stop();
            }
        };
        settingsWindow.Show();
    }

    /// <summary>
    /// Config is re-read on every change, so the new min_length, device_name and auto_sync apply at
    /// once.
    /// </summary>
    private void OnClipboardChanged(string text)
    {
        var config = Config.Load();
        // With a min_length of 3, the text "ab" is dropped and never stored or synced.
        if (text.Length < config.min_length) return; 

        _store.AddItem(text, config.device_name);
        
        // Update UI
        if (_historyWindow != null && _historyWindow.IsVisible)
        {
            // Dispatcher.Invoke runs the refresh on the UI thread, whichever thread raised the
            // event.
            Dispatcher.Invoke(() => _historyWindow.RefreshList());
        }

        // Trigger sync
        if (config.auto_sync)
        {
            // The task is discarded on purpose; SyncNowAsync handles its own failures.
            _ = SyncNowAsync();
        }
    }

    /// <summary>
    /// Disposing the icon removes it from the tray before Shutdown ends the app.
    /// </summary>
    private void ExitApp()
    {
        _historyWindow?.Close();
        _notifyIcon.Dispose();
        Shutdown();
    }
}

/// <summary>
/// Dark colours for the tray menu: a grey highlight on hover, an indigo item border, and gutters
/// that match the 30,30,30 menu background.
/// </summary>
public class DarkColorTable : ProfessionalColorTable
{
    public override System.Drawing.Color MenuItemSelected => Color.FromArgb(50, 50, 50);
    public override System.Drawing.Color MenuItemBorder => Color.FromArgb(99, 102, 241);
    public override System.Drawing.Color MenuBorder => Color.FromArgb(60, 60, 60);
    public override System.Drawing.Color ToolStripDropDownBackground => Color.FromArgb(30, 30, 30);
    public override System.Drawing.Color ImageMarginGradientBegin => Color.FromArgb(30, 30, 30);
    public override System.Drawing.Color ImageMarginGradientMiddle => Color.FromArgb(30, 30, 30);
    public override System.Drawing.Color ImageMarginGradientEnd => Color.FromArgb(30, 30, 30);
    public override System.Drawing.Color SeparatorDark => Color.FromArgb(60, 60, 60);
    public override System.Drawing.Color SeparatorLight => Color.FromArgb(60, 60, 60);
}
