/*
 * Shows a snapshot of the store's items and copies a clicked item back to the clipboard. It also
 * pins or unpins an item through the store, then redraws and raises PinToggled. RefreshList must
 * run after any change to the store, since the list holds only what GetItems returned.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CopySync.Models;
using CopySync.Utils;

namespace CopySync.UI
{
    public partial class HistoryWindow : Window
    {
        private readonly ClipboardStore _store;

        public event EventHandler? PinToggled;

        public HistoryWindow(ClipboardStore store)
        {
            InitializeComponent();
            _store = store;
        }

        public void RefreshList()
        {
            // Texts are fetched again on each refresh, so a language change shows the next time
            // the list is drawn.
            TitleText.Text = LanguageManager.Get("HistoryTitle");
            Resources["PinTip"] = LanguageManager.Get("PinTooltip");

            var items = _store.GetItems();
            HistoryList.ItemsSource = items;
            EmptyText.Text = items.Count == 0 ? LanguageManager.Get("HistoryEmpty") : "";
        }

        // Copy the item back to the clipboard
        private void Item_Click(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the bound ClipboardItem; other senders are
            // ignored.
            if (((FrameworkElement)sender).DataContext is ClipboardItem item)
            {
                Clipboard.SetText(item.Text);
                Hide();
            }
        }

        private void Pin_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ClipboardItem item)
            {
                _store.TogglePin(item);
                RefreshList();
                PinToggled?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The window hides as soon as it loses focus, for example after a click elsewhere.
        /// </summary>
        private void Window_Deactivated(object? sender, EventArgs e)
        {
            Hide();
        }
    }
}
