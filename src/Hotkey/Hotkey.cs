/*
 * Registers a system-wide key combination for a WPF window through the Win32 hotkey API and
 * reports each press as a .NET event. The constructor hooks the window's message procedure before
 * registering. WndProc filters hotkey messages by this instance's id, and Dispose unregisters and
 * unhooks.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace RalbeTo.Hotkey
{
    public delegate void HotKeyPressedEvent(object sender, EventArgs e);

    /// <summary>
    /// A global hotkey registered for a window: raises HotKeyPressed when the window receives
    /// WmHotKey for it, and unregisters on Dispose.
    /// </summary>
    public sealed class HotKey : IDisposable
    {
        /// <summary>
        /// Shared counter that gives each instance the next id: 1, 2, 3 and so on.
        /// </summary>
        private static int intLastID = 0;

        private readonly int intID;
        private readonly IntPtr hWnd;
        private readonly HwndSource objSource;

        public event HotKeyPressedEvent HotKeyPressed;

        public HotKey(ModifierKeys modifierKeys, Keys key, Window window)
        {
            intID = ++intLastID;
            // EnsureHandle creates the native window handle if the window has not been shown yet,
            // so a hotkey can be set up before Show.
            hWnd = new WindowInteropHelper(window).EnsureHandle();
            objSource = HwndSource.FromHwnd(hWnd);
            objSource.AddHook(WndProc);

            if (!HotKeyWinApi.RegisterHotKey(hWnd, intID, modifierKeys, key))
            {
                // On failure the hook is removed again before throwing, so the window keeps no
                // hook for an unregistered id.
                objSource.RemoveHook(WndProc);
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error(), "RegisterHotKey " + modifierKeys + "+" + key);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == HotKeyWinApi.WmHotKey && wParam.ToInt32() == intID)
            {
                HotKeyPressedEvent handler = HotKeyPressed;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
                // Only this instance's hotkey message is marked handled; all others pass on.
                handled = true;
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            HotKeyWinApi.UnregisterHotKey(hWnd, intID);
            objSource.RemoveHook(WndProc);
        }
    }
}
