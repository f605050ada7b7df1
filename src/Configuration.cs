/*
 * Holds every RalbeTo option as a typed Config object built from a name string and a default
 * value, exposed through get/set properties that mostly pass the field straight through. A few
 * properties compute their result instead: Version and Platform read the running assembly and
 * process, HotKeyDialCountryCode reads the Windows regional settings from the registry,
 * CheckUpdateDisabled depends on the license check, and HideConfigTabLicense forces its value to
 * true. The constructor seeds the contact lookup pattern list from TelPattern when that list is
 * empty. The IsLicensed overloads all lead into one check that builds a License.Key from the
 * program ID, today's date and a SIP domain list, validates a key string against it, and logs and
 * returns false on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Globalization;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace RalbeTo
{
    /// <summary>
    /// Central configuration class for RalbeTo (takes care of all available options)
    /// </summary>
    public class Configuration
    {
        // Information
        #region Information

        public string Version
        {
            get
            {
                // Reads the version of the assembly that contains this code, formatted by
                // Version.ToString as dotted numbers such as 1.2.0.0.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string Platform
        {
            get
            {
                // Pointer size in bytes times eight gives the bitness of the running process as
                // text: 4 bytes yields "32" and 8 bytes yields "64". It describes the process, not
                // the operating system, so a 32-bit process on 64-bit Windows reports "32".
                return ((IntPtr.Size * 8)).ToString();
            }
        }

        #endregion

        // Option settings defaults
        #region Option settings defaults

        private int ProgramID = 2049;

        /// <summary>
        /// Each field pairs a name (first argument) with a default value. Property names below do
        /// not always match these names, e.g. ContactLookupTelsearchAPIKey uses "APIKey" and
        /// ContactLookupSearchKnownContact uses "SearchKnownContact".
        /// </summary>
        private ConfigString pLicenseKey = new ConfigString("LicenseKey", string.Empty);

        private ConfigBoolean pDebugLogging = new ConfigBoolean("DebugLogging", false);

        private ConfigBoolean pCustomBalloon = new ConfigBoolean("CustomBalloon", false);

        private ConfigInt pCustomBalloonOffsetX = new ConfigInt("CustomBalloonOffsetX", 0);

        private ConfigInt pCustomBalloonOffsetY = new ConfigInt("CustomBalloonOffsetY", 0);

        /// <summary>
        /// Default of 4000, which the property below documents as milliseconds, i.e. four seconds.
        /// </summary>
        private ConfigInt pCustomBalloonDisplayTime = new ConfigInt("CustomBalloonDisplayTime", 4000);

        /// <summary>
        /// Defaults to the culture of the thread that constructs this Configuration, captured once
        /// when the field is initialised.
        /// </summary>
        private ConfigCultureInfo pCultureInfo = new ConfigCultureInfo("CultureInfo", System.Globalization.CultureInfo.CurrentCulture);

        private ConfigBoolean pDisableUserConfig = new ConfigBoolean("DisableUserConfig", false);

        private ConfigBoolean pEnableContactLookup = new ConfigBoolean("EnableContactLookup", true);

        private ConfigBoolean pEnableBusyCalls = new ConfigBoolean("EnableBusyCalls", true);

        private ConfigBoolean pEnableHotkeyDialer = new ConfigBoolean("EnableHotkeyDialer", true);

        /// <summary>
        /// Anchored at both ends, so the whole number must match one branch: "+41" plus exactly
        /// nine digits whose first two are not 75 to 79, or "+423" plus exactly seven digits. For
        /// example "+41441234567" matches, "+41761234567" is rejected by the lookahead, and
        /// "+4144123456" is one digit short.
        /// </summary>
        private ConfigString pTelPattern = new ConfigString("TelPattern", @"^(\+41(?!7[5-9])\d{9}|\+423\d{7})$");

        /// <summary>
        /// Starts empty; the constructor replaces it with a seeded entry built from TelPattern when
        /// it is still empty.
        /// </summary>
        private ConfigStringArray pContactLookupPatterns = new ConfigStringArray("ContactLookupPatterns", new string[] { });

        private ConfigBoolean pContactLookupSearchKnownContact = new ConfigBoolean("SearchKnownContact", false);

        private ConfigBoolean pContactLookupCopyToClipboard = new ConfigBoolean("ContactLookupCopyToClipboard", true);

        private ConfigInt pContactLookupSource = new ConfigInt("ContactLookupSource", 0);

        private ConfigInt pContactLookupCutDigits = new ConfigInt("ContactLookupCutDigits", 3);

        private ConfigString pContactLookupTelsearchAPIKey = new ConfigString("APIKey", string.Empty);

        private ConfigString pContactLookupKlicktelAPIKey = new ConfigString("ContactLookupKlicktelAPIKey", "YOUR_KLICKTEL_API_KEY");

        private ConfigString pContactLookupLDAPServer = new ConfigString("ContactLookupLDAPServer", string.Empty);

        /// <summary>
        /// 636 is the standard port for LDAP over SSL (LDAPS).
        /// </summary>
        private ConfigInt pContactLookupLDAPServerPort = new ConfigInt("ContactLookupLDAPServerPort", 636);

        private ConfigString pContactLookupLDAPBaseDN = new ConfigString("ContactLookupLDAPBaseDN", string.Empty);

        private ConfigString pContactLookupLDAPUser = new ConfigString("ContactLookupLDAPUser", string.Empty);

        private ConfigString pContactLookupLDAPPassword = new ConfigString("ContactLookupLDAPPassword", string.Empty);

        /// <summary>
        /// An OR filter over four phone attributes, each a wildcard substring test around the {0}
        /// placeholder, so formatting it with a number inserts that same value into all four tests.
        /// </summary>
        private ConfigString pContactLookupLDAPFilter = new ConfigString("ContactLookupLDAPFilter", @"(|(telephoneNumber=*{0}*)(Mobile=*{0}*)(ipPhone=*{0}*)(homephone=*{0}*))");

        private ConfigString pContactLookupTwixTelPath = new ConfigString("ContactLookupTwixTelPath", @"D:\");

        private ConfigBusyBehaviorType pBusyBehavior = new ConfigBusyBehaviorType("BusyBehavior", BusyBehaviorType.Busy);

        private ConfigModalityDisconnectReason pBusyDisconnectReason = new ConfigModalityDisconnectReason("BusyDisconnectReason", ModalityDisconnectReason.Busy);

        /// <summary>
        /// Delegated busy calls are disconnected with Timeout by default, unlike the Busy reason
        /// used for direct calls.
        /// </summary>
        private ConfigModalityDisconnectReason pBusyDisconnectReasonDelegated = new ConfigModalityDisconnectReason("BusyDisconnectReasonDelegated", ModalityDisconnectReason.Timeout);

        /// <summary>
        /// Forwarded busy calls default to None, so the three busy cases each start with a
        /// different disconnect reason.
        /// </summary>
        private ConfigModalityDisconnectReason pBusyDisconnectReasonForwarded = new ConfigModalityDisconnectReason("BusyDisconnectReasonForwarded", ModalityDisconnectReason.None);

        private ConfigString pBusyIMAnswer = new ConfigString("BusyIMAnswer", "I'm on the phone. Please call me later.");

        private ConfigString pBusyContactURI = new ConfigString("BusyContactURI", string.Empty);

        private ConfigBoolean pHotKeyDialPrompt = new ConfigBoolean("HotKeyDialPrompt", true);

        private ConfigModifierKeys pHotKeyDialModifier = new ConfigModifierKeys("HotKeyDialModifier", ModifierKeys.None);

        /// <summary>
        /// The key type comes from RalbeTo.Hotkey.Keys, while the modifier uses the WPF
        /// ModifierKeys; with the None modifier default, F8 alone is the hotkey.
        /// </summary>
        private ConfigKeys pHotKeyDialKey = new ConfigKeys("HotKeyDialKey", RalbeTo.Hotkey.Keys.F8);

        private ConfigStringArray pHotKeyDialerNormalization = new ConfigStringArray("HotkeyDialNormalization", new string[] { });

        /// <summary>
        /// Plain string cache rather than a Config option: only the HotKeyDialCountryCode getter
        /// writes it, and its setter never does.
        /// </summary>
        private string pHotKeyDialerCountryCode = string.Empty;

        private ConfigBoolean pEnableRunCmd = new ConfigBoolean("EnableRunCmd", false);

        private ConfigStringArray pRunCmdItems = new ConfigStringArray("RunCmdItems", new string[] { });

        private ConfigBoolean pEnablePOR = new ConfigBoolean("EnablePOR", false);

        private ConfigStringArray pPORItems = new ConfigStringArray("PORItems", new string[] { });

        private ConfigStringArray pSIPDomains = new ConfigStringArray("SIPDomains", new string[] { });

        private ConfigBoolean pCheckUpdateDisabled = new ConfigBoolean("DisableUpdateCheck", false);

        private ConfigBoolean pHideMenuCallHistory = new ConfigBoolean("HideMenuCallHistory", false);

        private ConfigBoolean pHideMenuRunCmd = new ConfigBoolean("HideMenuRunCmd", false);

        private ConfigBoolean pHideMenuBusyCalls = new ConfigBoolean("HideMenuBusyCalls", false);

        private ConfigBoolean pHideMenuBusyCallsNone = new ConfigBoolean("HideMenuBusyCallsNone", false);

        private ConfigBoolean pHideMenuBusyCallsBusy = new ConfigBoolean("HideMenuBusyCallsBusy", false);

        private ConfigBoolean pHideMenuBusyCallsIgnore = new ConfigBoolean("HideMenuBusyCallsIgnore", false);

        private ConfigBoolean pHideMenuBusyCallsForward = new ConfigBoolean("HideMenuBusyCallsForward", false);

        private ConfigBoolean pHideMenuBusyCallsTarget = new ConfigBoolean("HideMenuBusyCallsTarget", false);

        private ConfigBoolean pHideMenuConfig = new ConfigBoolean("HideMenuConfig", false);

        private ConfigBoolean pHideMenuExit = new ConfigBoolean("HideMenuExit", false);

        private ConfigBoolean pHideConfigTabGeneral = new ConfigBoolean("HideConfigTabGeneral", false);

        private ConfigBoolean pHideConfigTabContactLookup = new ConfigBoolean("HideConfigTabContactLookup", false);

        private ConfigBoolean pHideConfigTabBusyCalls = new ConfigBoolean("HideConfigTabBusyCalls", false);

        private ConfigBoolean pHideConfigTabHotkeyDialer = new ConfigBoolean("HideConfigTabHotkeyDialer", false);

        private ConfigBoolean pHideConfigTabRunCmd = new ConfigBoolean("HideConfigTabRunCmd", false);

        private ConfigBoolean pHideConfigTabPOR = new ConfigBoolean("HideConfigTabPOR", false);

        /// <summary>
        /// Unlike every other hide flag this one defaults to true, and its getter forces true on
        /// each read anyway.
        /// </summary>
        private ConfigBoolean pHideConfigTabLicense = new ConfigBoolean("HideConfigTabLicense", true);

        #endregion

        // Options
        #region Options

        /// <summary>
        /// Enables Debug Logging
        /// </summary>
        public ConfigBoolean DebugLogging
        {
            get { return pDebugLogging; }
            set { pDebugLogging = value; }
        }

        /// <summary>
        /// Disables update check
        /// </summary>
        public ConfigBoolean CheckUpdateDisabled
        {
            // When unlicensed, returns a new ConfigBoolean with an empty name and false, so the
            // update check cannot be disabled; anything written to that object's Value is lost
            // because a fresh object is returned on every read. Each read also runs the full
            // license check.
            get 
            {
                // If it is not licensed return false
                if (IsLicensed())
                    return pCheckUpdateDisabled;
                else
                    return new ConfigBoolean("", false);
            }
            // The assigned object is kept even when unlicensed and only becomes visible through
            // the getter once IsLicensed() returns true.
            set { pCheckUpdateDisabled = value; }
        }

        /// <summary>
        /// Enables custom popup window
        /// </summary>
        public ConfigBoolean CustomBalloon
        {
            get { return pCustomBalloon; }
            set { pCustomBalloon = value; }
        }

        /// <summary>
        /// Offset X-coordinate for popup
        /// </summary>
        public ConfigInt CustomBalloonOffsetX
        {
            get { return pCustomBalloonOffsetX; }
            set { pCustomBalloonOffsetX = value; }
        }

        /// <summary>
        /// Offset Y-coordinate for popup
        /// </summary>
        public ConfigInt CustomBalloonOffsetY
        {
            get { return pCustomBalloonOffsetY; }
            set { pCustomBalloonOffsetY = value; }
        }

        /// <summary>
        /// Time in ms to display the popup
        /// </summary>
        public ConfigInt CustomBalloonDisplayTime
        {
            get { return pCustomBalloonDisplayTime; }
            set { pCustomBalloonDisplayTime = value; }
        }

        /// <summary>
        /// Sets a culture info
        /// </summary>
        public ConfigCultureInfo CultureInfo
        {
            get { return pCultureInfo; }
            set { pCultureInfo = value; }
        }

        /// <summary>
        /// Disables the config tool
        /// </summary>
        public ConfigBoolean DisableUserConfig
        {
            get { return pDisableUserConfig; }
            set { pDisableUserConfig = value; }
        }

        /// <summary>
        /// Licensekey used to test against licensed features
        /// </summary>
        public ConfigString LicenseKey
        {
            get { return pLicenseKey; }
            set { pLicenseKey = value; }
        }

        // List of SIP Domains covered by the license key
        public ConfigStringArray SIPDomains
        {
            // Used by IsLicensed() as the domain list the key is validated against, and by the
            // single-domain overload as the list it searches.
            get { return pSIPDomains; }
            set { pSIPDomains = value; }
        }

        // ------------------------
        // Functional Options
        // ------------------------

        /// <summary>
        /// Enable or disable contact lookup
        /// </summary>
        public ConfigBoolean EnableContactLookup
        {
            get { return pEnableContactLookup; }
            set { pEnableContactLookup = value; }
        }

        /// <summary>
        /// Enable or disable busy calls feature
        /// </summary>
        public ConfigBoolean EnableBusyCalls
        {
            get { return pEnableBusyCalls; }
            set { pEnableBusyCalls = value; }
        }

        /// <summary>
        /// Enable or disable hotkey dialer
        /// </summary>
        public ConfigBoolean EnableHotkeyDialer
        {
            get { return pEnableHotkeyDialer; }
            set { pEnableHotkeyDialer = value; }
        }

        /// <summary>
        /// Enables or disables "run command"
        /// </summary>
        public ConfigBoolean EnableRunCmd
        {
            get { return pEnableRunCmd; }
            set { pEnableRunCmd = value; }
        }

        /// <summary>
        /// Enables or disables the presence rules
        /// </summary>
        public ConfigBoolean EnablePOR
        {
            get { return pEnablePOR; }
            set { pEnablePOR = value; }
        }

        // Caller ID regexes for valid tel:URIs
        public ConfigString TelPattern
        {
            // Read by the constructor to seed ContactLookupPatterns; the seeded entry is a
            // concatenated copy, so assigning a new TelPattern later does not change it.
            get { return pTelPattern; }
            set { pTelPattern = value; }
        }

        // ------------------------
        // Contact Lookup Options
        // ------------------------

        // List of patterns to do a contact lookup on
        public ConfigStringArray ContactLookupPatterns
        {
            get { return pContactLookupPatterns; }
            set { pContactLookupPatterns = value; }
        }

        // Search in Known Contacts for number match
        public ConfigBoolean ContactLookupSearchKnownContact
        {
            get { return pContactLookupSearchKnownContact; }
            set { pContactLookupSearchKnownContact = value; }
        }

        // Copy the digits of the caller-id to the clipboard
        public ConfigBoolean ContactLookupCopyToClipboard
        {
            get { return pContactLookupCopyToClipboard; }
            set { pContactLookupCopyToClipboard = value; }
        }

        // Contact source information
        public ConfigInt ContactLookupSource
        {
            // Kept as a plain int rather than an enum-typed option, with 0 as the default.
            get { return pContactLookupSource; }
            set { pContactLookupSource = value; }
        }

        // Number of digits to cut from the caller ID
        public ConfigInt ContactLookupCutDigits
        {
            get { return pContactLookupCutDigits; }
            set { pContactLookupCutDigits = value; }
        }

        // TelSearch API Key
        public ConfigString ContactLookupTelsearchAPIKey
        {
            get { return pContactLookupTelsearchAPIKey; }
            set { pContactLookupTelsearchAPIKey = value; }
        }

        // Klicktel API Key
        public ConfigString ContactLookupKlicktelAPIKey
        {
            get { return pContactLookupKlicktelAPIKey; }
            set { pContactLookupKlicktelAPIKey = value; }
        }

        // LDAP Server
        public ConfigString ContactLookupLDAPServer
        {
            get { return pContactLookupLDAPServer; }
            set { pContactLookupLDAPServer = value; }
        }

        // LDAP Server Port
        public ConfigInt ContactLookupLDAPServerPort
        {
            get { return pContactLookupLDAPServerPort; }
            set { pContactLookupLDAPServerPort = value; }
        }

        // LDAP BaseDN
        public ConfigString ContactLookupLDAPBaseDN
        {
            get { return pContactLookupLDAPBaseDN; }
            set { pContactLookupLDAPBaseDN = value; }
        }

        // LDAP User
        public ConfigString ContactLookupLDAPUser
        {
            get { return pContactLookupLDAPUser; }
            set { pContactLookupLDAPUser = value; }
        }

        // LDAP Password
        public ConfigString ContactLookupLDAPPassword
        {
            get { return pContactLookupLDAPPassword; }
            set { pContactLookupLDAPPassword = value; }
        }
        
        // LDAP Filter
        public ConfigString ContactLookupLDAPFilter
        {
            get { return pContactLookupLDAPFilter; }
            set { pContactLookupLDAPFilter = value; }
        }

        // Twix TelIndex Path
        public ConfigString ContactLookupTwixTelPath
        {
            get { return pContactLookupTwixTelPath; }
            set { pContactLookupTwixTelPath = value; }
        }

        // ------------------------
        // Busy Call Options
        // ------------------------

        // Busy handling behavior
        public ConfigBusyBehaviorType BusyBehavior
        {
            get { return pBusyBehavior; }
            set { pBusyBehavior = value; }
        }

        // ModalityDisconnectReason sent for busy calls
        public ConfigModalityDisconnectReason BusyDisconnectReason
        {
            get { return pBusyDisconnectReason; }
            set { pBusyDisconnectReason = value; }
        }

        // ModalityDisconnectReason sent for delegated busy calls
        public ConfigModalityDisconnectReason BusyDisconnectReasonDelegated
        {
            get { return pBusyDisconnectReasonDelegated; }
            set { pBusyDisconnectReasonDelegated = value; }
        }

        // ModalityDisconnectReason sent for forwarded busy calls
        public ConfigModalityDisconnectReason BusyDisconnectReasonForwarded
        {
            get { return pBusyDisconnectReasonForwarded; }
            set { pBusyDisconnectReasonForwarded = value; }
        }

        // Answer Text im Message
        public ConfigString BusyIMAnswer
        {
            get { return pBusyIMAnswer; }
            set { pBusyIMAnswer = value; }
        }

        // Contact URI for busy calls
        public ConfigString BusyContactURI
        {
            get { return pBusyContactURI; }
            set { pBusyContactURI = value; }
        }
        
        // ------------------------
        // Hotkey Dialer Options
        // ------------------------

        // Hotkey Dialer prompt
        public ConfigBoolean HotKeyDialPrompt
        {
            get { return pHotKeyDialPrompt; }
            set { pHotKeyDialPrompt = value; }
        }

        // Hotkey Dialer modifier key
        public ConfigModifierKeys HotKeyDialModifier
        {
            get { return pHotKeyDialModifier; }
            set { pHotKeyDialModifier = value; }
        }

        // Hotkey Dialer hotkey
        public ConfigKeys HotKeyDialKey
        {
            get { return pHotKeyDialKey; }
            set { pHotKeyDialKey = value; }
        }

        // Normalize dial input
        public ConfigStringArray HotKeyDialNormalization
        {
            // The property is HotKeyDialNormalization, the field is pHotKeyDialerNormalization and
            // its name string is "HotkeyDialNormalization", so all three spellings refer to this
            // one option.
            get { return pHotKeyDialerNormalization; }
            set { pHotKeyDialerNormalization = value; }
        }

        // Country Code, retrieved from registry
        public string HotKeyDialCountryCode
        {
            get
            {
                object value = null;
                // Registry.GetValue returns the default 41 when the iCountry value is missing, and
                // null only when the key itself does not exist.
                value = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\International", "iCountry", 41);
                // The value is prefixed with "+", so the default yields "+41" and a stored 49
                // yields "+49". On null the cached value from an earlier read is kept, which
                // starts out empty.
                if (value != null) pHotKeyDialerCountryCode = "+" + value;

                return pHotKeyDialerCountryCode;
            }

            // Assignments are ignored; the registry is read again on every get.
            set { }
        }
        
        // ------------------------
        // Run Command Options
        // ------------------------

        // Run commands
        public ConfigStringArray RunCmdItems
        {
            get { return pRunCmdItems; }
            set { pRunCmdItems = value; }
        }

        // ------------------------
        // Presence Rule Options
        // ------------------------

        public ConfigStringArray PORItems
        {
            get { return pPORItems; }
            set { pPORItems = value; }
        }

        // ------------------------
        // Hide options in GUI
        // ------------------------
        #region Hide options in GUI
        public ConfigBoolean HideMenuCallHistory
        {
            // The HideMenu and HideConfigTab flags carry no logic here and default to false,
            // except HideConfigTabLicense; code that builds the menu and config tabs reads them.
            get { return pHideMenuCallHistory; }
            set { pHideMenuCallHistory = value; }
        }

        public ConfigBoolean HideMenuRunCmd
        {
            get { return pHideMenuRunCmd; }
            set { pHideMenuRunCmd = value; }
        }

        public ConfigBoolean HideMenuBusyCalls
        {
            get { return pHideMenuBusyCalls; }
            set { pHideMenuBusyCalls = value; }
        }

        public ConfigBoolean HideMenuBusyCallsNone
        {
            get { return pHideMenuBusyCallsNone; }
            set { pHideMenuBusyCallsNone = value; }
        }

        public ConfigBoolean HideMenuBusyCallsBusy
        {
            get { return pHideMenuBusyCallsBusy; }
            set { pHideMenuBusyCallsBusy = value; }
        }

        public ConfigBoolean HideMenuBusyCallsIgnore
        {
            get { return pHideMenuBusyCallsIgnore; }
            set { pHideMenuBusyCallsIgnore = value; }
        }

        public ConfigBoolean HideMenuBusyCallsForward
        {
            get { return pHideMenuBusyCallsForward; }
            set { pHideMenuBusyCallsForward = value; }
        }

        public ConfigBoolean HideMenuBusyCallsTarget
        {
            get { return pHideMenuBusyCallsTarget; }
            set { pHideMenuBusyCallsTarget = value; }
        }

        public ConfigBoolean HideMenuConfig
        {
            get { return pHideMenuConfig; }
            set { pHideMenuConfig = value; }
        }

        public ConfigBoolean HideMenuExit
        {
            get { return pHideMenuExit; }
            set { pHideMenuExit = value; }
        }

        public ConfigBoolean HideConfigTabGeneral
        {
            get { return pHideConfigTabGeneral; }
            set { pHideConfigTabGeneral = value; }
        }

        public ConfigBoolean HideConfigTabContactLookup
        {
            get { return pHideConfigTabContactLookup; }
            set { pHideConfigTabContactLookup = value; }
        }

        public ConfigBoolean HideConfigTabBusyCalls
        {
            get { return pHideConfigTabBusyCalls; }
            set { pHideConfigTabBusyCalls = value; }
        }

        public ConfigBoolean HideConfigTabHotkeyDialer
        {
            get { return pHideConfigTabHotkeyDialer; }
            set { pHideConfigTabHotkeyDialer = value; }
        }
        public ConfigBoolean HideConfigTabRunCmd
        {
            get { return pHideConfigTabRunCmd; }
            set { pHideConfigTabRunCmd = value; }
        }

        public ConfigBoolean HideConfigTabPOR
        {
            get { return pHideConfigTabPOR; }
            set { pHideConfigTabPOR = value; }
        }

        public ConfigBoolean HideConfigTabLicense
        {
            get 
            { 
                // Hide license tab always
                pHideConfigTabLicense.Value = true;
                // Setting Value to true before returning makes the flag true on every read,
                // whatever was stored or assigned before, and it also changes the shared object a
                // caller may hold.
                return pHideConfigTabLicense; 
            }
            // A replacement object is accepted, but the getter overwrites its Value with true on
            // the next read.
            set { pHideConfigTabLicense = value; }
        }
        #endregion

        #endregion 

        /// <summary>
        /// Constructor - Adds the defaultvalueto the caller-id patterns list
        /// </summary>
        public Configuration()
        {
            // Add telpattern to index 0 
            if (pContactLookupPatterns.Value.Length == 0)
            {
                // Builds a two-element array: the first entry is the TelSearchCH enum value cast
                // to int, a colon and the current TelPattern, and the second element is null. Code
                // that reads the patterns sees both elements.
                string[] t = { ((int)ContactLookup.DatasourceType.TelSearchCH).ToString() + ":" + pTelPattern.Value, null };
                // Replaces the option's array as a whole instead of editing the empty default in
                // place.
                pContactLookupPatterns.Value = t;
            }
        }

        #region IsLicensed functions
        // Check if Configuration is Licensed
        public bool IsLicensed()
        {
            // Checks the stored license key against the whole configured SIP domain list; both
            // values are passed on as they are.
            return IsLicensed(SIPDomains.Value, LicenseKey.Value);
        }

        // Check if RalbeTo is licensed for the SIP Domain specified
        public bool IsLicensed(string SIPDomain)
        {
            bool retVal = false;
            // Lower-cases the argument before the try block, so the argument must not be null; an
            // exception here is not caught by this method.
            SIPDomain = SIPDomain.ToLower();
            string[] SIPDomains = this.SIPDomains.Value;

            // The configured key is validated against the full domain list first, then the
            // argument is looked up in that same list. A null entry in the list throws at ToLower
            // before any later match is reached, so the method logs and returns false.
            try
            {
                // Verify valid licensekey
                if (!IsLicensed())
                    return false;

                // Check if domain is licensed
                foreach (string domain in SIPDomains)
                    if (domain.ToLower() == SIPDomain)
                    {
                        // Both sides are lower-cased, so "A.B" matches "a.b"; the first match
                        // stops the loop.
                        retVal = true;
                        break;
                    }
            }
            catch (Exception ex)
            {
                // Logging is the only handling; the caller just receives false.
                Logger.Log("Exception: " + ex.ToString());
            }

            // Stays false unless the key is valid and the domain was found in the list.
            return retVal;
        }

        // Check if RalbeTo is licensed for the licensed sip domains
        public bool IsLicensed(string[] LicensedSIPDomains)
        {
            // Uses the stored license key with a caller-supplied domain list, e.g. to test a list
            // before saving it.
            return IsLicensed(LicensedSIPDomains, LicenseKey.Value);
        }

        // Check if RalbeTo is licensed for the licensed sip domains with a provided license key
        public bool IsLicensed(string[] LicensedSIPDomains, string currentLicenseKey)
        {
            bool retVal = false;
            try
            {
                // The fixed ProgramID, today's date and the given domain list all go into the key
                // object that the supplied string is checked against by IsValid.
                RalbeTo.License.Key licensekey = new RalbeTo.License.Key(ProgramID, DateTime.Today, LicensedSIPDomains);
                
                // Check if licensekey is valid
                if (!licensekey.IsValid(currentLicenseKey))
                    return false;

                // Reached only when IsValid accepted the key.
                retVal = true;
            }
            catch (Exception ex)
            {
                // Any exception while building or checking the key is logged and turned into
                // false, so callers never see it.
                Logger.Log("Exception: " + ex.ToString());
            }

            // False after any exception or rejection, true only after IsValid succeeded.
            return retVal;
        }
        #endregion 
    }
}
