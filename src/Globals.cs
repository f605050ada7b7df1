/*
 * Declares two enums with fixed integer values: BusyBehaviorType and ConfigSource.
 */
using System.Windows;

namespace RalbeTo
{
    public enum BusyBehaviorType
    {
        None = 0,
        Busy = 1,
        VoiceMail = 2,
        Forward = 3
    }

    public enum ConfigSource
    {
        None = 0,
        Default = 1,
        HKLM = 2,
        HKCU = 3,
        GPO = 4
    }
}
