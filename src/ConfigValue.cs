/*
 * Registry-backed settings: each class wraps one named registry value of a single type, and every
 * read of its Value property queries the registry again. The read checks a policy key, the current
 * user's key, an older current-user key and a machine key in that order, and the first hit wins.
 * Assigning Value writes only to the current user's key, so policy and machine entries are left
 * untouched and can still win on the next read. Source reports where the last read found the
 * value, so it is only meaningful after Value has been read or assigned. Registry and conversion
 * failures are logged and swallowed, leaving the previous value in place.
 */
using System;
using Microsoft.Win32;
using System.Globalization;
using System.Windows.Input;

namespace RalbeTo
{
    /// <summary>
    /// Holds the four key paths that every setting class consults. They are per-instance fields
    /// rather than constants, so changing one on an object redirects only that object's reads and
    /// writes. The static Registry methods need each path to begin with a root hive name such as
    /// HKEY_CURRENT_USER, which all four do.
    /// </summary>
    public class ConfigValue
    {
        /// <summary>
        /// Second in the read order, and the only location SetValue writes to in every subclass.
        /// </summary>
        public string RegistryBaseHKCU = @"HKEY_CURRENT_USER\Software\RalbeTo.com\RalbeTo\v4.0";
        /// <summary>
        /// Older per-user location, read third. A hit here is reported as ConfigSource.HKCU, so
        /// callers cannot tell it apart from the current key. Nothing in these classes writes to
        /// it.
        /// </summary>
        public string RegistryBaseHKCUlegacy = @"HKEY_CURRENT_USER\Software\RalbeTo.com\RalbeTo\v3.0";
        /// <summary>
        /// Machine-wide fallback, read last, so any per-user value hides it.
        /// </summary>
        public string RegistryBaseHKLM = @"HKEY_LOCAL_MACHINE\Software\RalbeTo.com\RalbeTo\v4.0";
        /// <summary>
        /// Policy location, read first. A value here overrides user and machine entries, including
        /// whatever the setter has just written.
        /// </summary>
        public string RegistryBaseGPO = @"HKEY_LOCAL_MACHINE\Software\Policies\RalbeTo.com\RalbeTo\v4.0";
    }

    public class ConfigBoolean : ConfigValue
    {
        /// <summary>
        /// Registry value name looked up under each of the four base keys; the same name is used at
        /// every location.
        /// </summary>
        private string strRegValue;
        /// <summary>
        /// Last known value. It starts as the constructor default and is replaced by a successful
        /// read or by the setter. A read that finds nothing does not reset it.
        /// </summary>
        private bool pValue;
        /// <summary>
        /// Where pValue came from. Holds the enum's zero value until Value is first read or
        /// assigned.
        /// </summary>
        private ConfigSource pSource;

        /// <summary>
        /// Leaves pValue false, so a setting absent from all four locations reads as false.
        /// </summary>
        public ConfigBoolean(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigBoolean(string strRegValue, bool defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        /// <summary>
        /// There is no cache beyond pValue: every get costs up to four registry lookups.
        /// </summary>
        public bool Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                // pValue is set first so that SetValue writes the new value. Source becomes None
                // until the next get. For example, if the policy key holds 0, assigning true
                // writes 1 to the user key, but the next get returns false with Source GPO.
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        /// <summary>
        /// Does not trigger a read, so read Value first to get a current answer.
        /// </summary>
        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        /// <summary>
        /// Stops at the first location whose lookup returns non-null. Because null is passed as the
        /// default, Registry.GetValue returns null both when the key is missing and when only the
        /// value is missing, and both count as absent.
        /// </summary>
        private void GetValue()
        {
            object objValue = null;

            try
            {
                // Set before any lookup. If all four lookups miss, or a conversion throws, Source
                // is left at Default while pValue keeps its previous content.
                pSource = ConfigSource.Default;

                // Example: with no policy value, a DWORD 1 in the current user key and 0 under the
                // machine key, the read ends in the user branch and returns true with Source HKCU.
                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // A DWORD arrives as a boxed int, which Convert.ToBoolean maps to false for 0
                    // and true for any other number. A string value must spell True or False; text
                    // such as "1" throws FormatException, which the catch logs.
                    pValue = Convert.ToBoolean(objValue);
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = Convert.ToBoolean(objValue);
                    pSource = ConfigSource.HKCU;
                    return;
                }

                // Consulted only when the current user key lacks the value. Once the setter has
                // written a value there, this older entry is ignored for that name.
                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = Convert.ToBoolean(objValue);
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = Convert.ToBoolean(objValue);
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                // Covers access errors and conversion failures alike. After logging, the getter
                // returns the unchanged pValue.
                Logger.Log("Exception: " + ex.ToString());
            }
            return;
        }

        /// <summary>
        /// Public, so calling it directly writes whatever pValue holds into the user key, including
        /// a value just read from the policy or machine key. Registry.SetValue creates the key path
        /// if it does not exist yet.
        /// </summary>
        public void SetValue()
        {
            try
            {
                // true is stored as DWORD 1 and false as 0, which the read path converts back
                // through Convert.ToBoolean.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, Convert.ToInt32(pValue), RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }


    /// <summary>
    /// Text setting stored as a REG_SZ value, using the same lookup order and write target.
    /// </summary>
    public class ConfigString : ConfigValue
    {
        private string strRegValue;
        private string pValue;
        private ConfigSource pSource;

        public ConfigString(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigString(string strRegValue, string defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public string Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // The direct cast needs the stored data to be a string. A DWORD or
                    // multi-string value throws InvalidCastException, which is logged, leaving
                    // pValue unchanged and Source at Default.
                    pValue = (string)objValue;
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (string)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (string)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (string)objValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return;
        }

        public void SetValue()
        {
            try
            {
                // A null pValue makes Registry.SetValue throw ArgumentNullException, which is
                // logged. Assigning null therefore writes nothing, and the next get returns
                // whatever the registry still holds, or null if nothing is found.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, pValue, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }


    /// <summary>
    /// List-of-strings setting stored as a REG_MULTI_SZ value.
    /// </summary>
    public class ConfigStringArray : ConfigValue
    {
        private string strRegValue;
        private string[] pValue;
        private ConfigSource pSource;

        public ConfigStringArray(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigStringArray(string strRegValue, string[] defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public string[] Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // A multi-string value comes back as string[]. Any other stored kind fails
                    // this cast and is logged.
                    pValue = (string[])objValue;
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (string[])objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (string[])objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (string[])objValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return;
        }

        public void SetValue()
        {
            try
            {
                // Registry.SetValue rejects a null array with ArgumentNullException, which the
                // catch logs without writing.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, pValue, RegistryValueKind.MultiString);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }

    }


    /// <summary>
    /// 32-bit integer setting stored as a DWORD.
    /// </summary>
    public class ConfigInt : ConfigValue
    {
        private string strRegValue;
        private int pValue;
        private ConfigSource pSource;

        public ConfigInt(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigInt(string strRegValue, int defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public int Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // Unboxing only succeeds on a boxed int, which is what a DWORD returns. A
                    // QWORD comes back as long and a string as string, and both throw
                    // InvalidCastException here.
                    pValue = (int)objValue;
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (int)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (int)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (int)objValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return ;
        }

        public void SetValue()
        {
            try
            {
                // The int is stored as its 32-bit pattern, so -1 becomes 0xFFFFFFFF and is read
                // back as -1 by the unboxing cast above.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, pValue, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }


    /// <summary>
    /// Enum setting stored as a DWORD holding the member's numeric value.
    /// </summary>
    public class ConfigBusyBehaviorType : ConfigValue
    {
        private string strRegValue;
        private BusyBehaviorType pValue;
        private ConfigSource pSource;

        public ConfigBusyBehaviorType(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigBusyBehaviorType(string strRegValue, BusyBehaviorType defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public BusyBehaviorType Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // Unboxing the boxed int straight to the enum works only when the enum's
                    // underlying type is int; otherwise InvalidCastException is logged. A number
                    // with no named member is accepted as-is, because the cast does not validate
                    // it.
                    pValue = (BusyBehaviorType)objValue;
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (BusyBehaviorType)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (BusyBehaviorType)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (BusyBehaviorType)objValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return;
        }

        public void SetValue()
        {
            try
            {
                // Stores the numeric value that the read path unboxes back into the enum.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, (int)pValue, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }


    /// <summary>
    /// Same DWORD enum pattern, applied to the conversation model's disconnect reason type.
    /// </summary>
    public class ConfigModalityDisconnectReason : ConfigValue
    {
        private string strRegValue;
        private Microsoft.Lync.Model.Conversation.ModalityDisconnectReason pValue;
        private ConfigSource pSource;

        public ConfigModalityDisconnectReason(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigModalityDisconnectReason(string strRegValue, Microsoft.Lync.Model.Conversation.ModalityDisconnectReason defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public Microsoft.Lync.Model.Conversation.ModalityDisconnectReason Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // As in the other enum settings, the stored number is unboxed directly,
                    // without checking that it names a defined member.
                    pValue = (Microsoft.Lync.Model.Conversation.ModalityDisconnectReason)objValue;
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (Microsoft.Lync.Model.Conversation.ModalityDisconnectReason)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (Microsoft.Lync.Model.Conversation.ModalityDisconnectReason)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (Microsoft.Lync.Model.Conversation.ModalityDisconnectReason)objValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return;
        }

        public void SetValue()
        {
            try
            {
                // Writes the enum's integer value as a DWORD, the counterpart of the unboxing
                // read.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, (int)pValue, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Culture setting stored as a culture name string and rebuilt into a CultureInfo on each read.
    /// </summary>
    public class ConfigCultureInfo : ConfigValue
    {
        private string strRegValue;
        private CultureInfo pValue;
        private ConfigSource pSource;

        /// <summary>
        /// Leaves pValue null, so an absent setting reads as null.
        /// </summary>
        public ConfigCultureInfo(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigCultureInfo(string strRegValue, CultureInfo defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public CultureInfo Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // Each successful read constructs a new CultureInfo. An unrecognised name
                    // throws CultureNotFoundException, and a non-string value fails the cast
                    // first. Either exception is logged with pValue unchanged.
                    pValue = new CultureInfo((string)objValue);
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = new CultureInfo((string)objValue);
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = new CultureInfo((string)objValue);
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = new CultureInfo((string)objValue);
                    pSource = ConfigSource.HKLM;
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }

            return;
        }

        public void SetValue()
        {
            try
            {
                // Stores the culture's Name, for example "en-US", which the read path passes back
                // to the CultureInfo constructor. A null pValue throws NullReferenceException
                // here; it is logged and nothing is written.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, pValue.Name, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Modifier-key flags setting stored as a DWORD.
    /// </summary>
    public class ConfigModifierKeys : ConfigValue
    {
        private string strRegValue;
        private System.Windows.Input.ModifierKeys pValue;
        private ConfigSource pSource;

        public ConfigModifierKeys(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigModifierKeys(string strRegValue, System.Windows.Input.ModifierKeys defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public System.Windows.Input.ModifierKeys Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // Combined flags survive the round trip: a stored 6 unboxes to Control (2)
                    // plus Shift (4).
                    pValue = (System.Windows.Input.ModifierKeys)objValue;
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (System.Windows.Input.ModifierKeys)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (System.Windows.Input.ModifierKeys)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (System.Windows.Input.ModifierKeys)objValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return;
        }

        public void SetValue()
        {
            try
            {
                // Convert.ToInt32 yields the flags' numeric value, for example Alt (1) plus
                // Control (2) is written as 3.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, Convert.ToInt32(pValue), RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Setting of type Hotkey.Keys stored as a DWORD.
    /// </summary>
    public class ConfigKeys : ConfigValue
    {
        private string strRegValue;
        private Hotkey.Keys pValue;
        private ConfigSource pSource;

        public ConfigKeys(string strRegValue)
        {
            this.strRegValue = strRegValue;
        }
        public ConfigKeys(string strRegValue, Hotkey.Keys defaultValue)
        {
            this.strRegValue = strRegValue;
            pValue = defaultValue;
        }

        public Hotkey.Keys Value
        {
            get
            {
                GetValue();
                return pValue;
            }
            set
            {
                pValue = value;
                pSource = ConfigSource.None;
                SetValue();
            }
        }

        public ConfigSource Source
        {
            get
            {
                return pSource;
            }
        }

        private void GetValue()
        {
            object objValue = null;

            try
            {
                pSource = ConfigSource.Default;

                objValue = Registry.GetValue(RegistryBaseGPO, this.strRegValue, null);
                if (objValue != null)
                {
                    // As with the other enum settings, the stored data must be a boxed value of
                    // the enum's underlying type for this unboxing to succeed.
                    pValue = (Hotkey.Keys)objValue;
                    pSource = ConfigSource.GPO;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCU, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (Hotkey.Keys)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKCUlegacy, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (Hotkey.Keys)objValue;
                    pSource = ConfigSource.HKCU;
                    return;
                }

                objValue = Registry.GetValue(RegistryBaseHKLM, this.strRegValue, null);
                if (objValue != null)
                {
                    pValue = (Hotkey.Keys)objValue;
                    pSource = ConfigSource.HKLM;
                    return;
                }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
            return;
        }

        public void SetValue()
        {
            try
            {
                // Writes the enum's numeric value through Convert.ToInt32, which the read path
                // unboxes back into Hotkey.Keys.
                Registry.SetValue(RegistryBaseHKCU, this.strRegValue, Convert.ToInt32(pValue), RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.ToString());
            }
        }
    }
}
