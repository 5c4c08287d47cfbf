/*
 * Turns the system's clipboard change messages into a ClipboardChanged event that carries the new
 * text. Start creates a hidden message-only window, hooks its message handling and registers it as
 * a clipboard listener. Only text content raises the event.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CopySync.Utils
{
    public static class ClipboardMonitor
    {
        private const int WM_CLIPBOARDUPDATE = 0x031D;
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);
        private static HwndSource? _source;

        public static event Action<string>? ClipboardChanged;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        public static void Start()
        {
            // Repeated calls return here, so the window is created and registered once.
            if (_source != null) return;

            // Message-only window that receives WM_CLIPBOARDUPDATE
            _source = new HwndSource(new HwndSourceParameters("CopySyncClipboardMonitor") { ParentWindow = HWND_MESSAGE, WindowStyle = 0 });
            _source.AddHook(WndProc);
            AddClipboardFormatListener(_source.Handle);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_CLIPBOARDUPDATE)
            {
                try
                {
                    // Runs on the thread that called Start, since the window's messages arrive
                    // there. A change with no text raises nothing.
                    if (Clipboard.ContainsText()) ClipboardChanged?.Invoke(Clipboard.GetText());
                }
                catch (COMException) { } // Another program holds the clipboard
            }
            // handled stays false, so the message still goes on to default handling.
            return IntPtr.Zero;
        }
    }
}
