/*
 * Declares the user32 calls that register and unregister a system-wide hotkey for a window handle
 * and that synthesize key events, plus the message id and flag used with them.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace RalbeTo.Hotkey
{
    class HotKeyWinApi
    {
        /// <summary>
        /// WM_HOTKEY, the message the window receives when its registered hotkey is pressed.
        /// </summary>
        public const int WmHotKey = 0x0312;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, ModifierKeys fsModifiers, Keys vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Key-up flag for keybd_event; without it the call sends a press.
        /// </summary>
        public const uint KeyEventKeyUp = 0x0002;

        /// <summary>
        /// Synthesizes a key press or release for the foreground application.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

    }
}
