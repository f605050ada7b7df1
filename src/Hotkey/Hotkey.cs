using System;
using System.Windows;
using System.Windows.Interop;

namespace RalbeTo.Hotkey
{
    /// <summary>
    /// Signature for the event raised when a registered hotkey is pressed.
    /// </summary>
    public delegate void HotKeyPressedEvent(object sender, EventArgs e);
}
