/*
 * Shows and edits the add-in's settings in a WPF window that works on one Configuration instance.
 * The constructor fills every control from that instance, disables each control whose value comes
 * from GPO and hides the tabs the configuration asks to hide. OK copies the controls back into the
 * same instance through setConfigValues and sets DialogResult true. Cancel sets false and copies
 * nothing. The license key text turns red or black as the key or the SIP domain list changes, and
 * four buttons open further settings dialogs modally.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using RalbeTo.Hotkey;
using Microsoft.Lync.Model.Conversation;
using System.Windows.Input;

namespace RalbeTo
{
    /// <summary>
    /// Interaktionslogik für ConfigForm.xaml
    /// </summary>
    public partial class ConfigForm : Window
    {

        /// <summary>
        /// Created once in the constructor. The form reads from and writes back into this single
        /// instance, so OK saves into the same object the controls were filled from.
        /// </summary>
        Configuration config;
        /// <summary>
        /// Key chosen for the hotkey dialer. It is seeded from the stored key when the form loads
        /// and replaced only when a pressed key parses, so OK writes the stored key back unchanged
        /// if no key was pressed.
        /// </summary>
        private Keys pHotkeyDialerKey;

        public ConfigForm()
        {
            // The configuration must exist before getConfigValues runs, and InitializeComponent
            // must run before it so that the named controls exist to be filled.
            config = new Configuration();
            InitializeComponent();
            getConfigValues();

            // When user configuration is disabled, OK is disabled, so setConfigValues cannot run
            // from this form. The controls still show the values, and Cancel still closes.
            if (config.DisableUserConfig.Value)
            {
                this.cmdOk.IsEnabled = false;
                tbConfigDisabled.Visibility = Visibility.Visible;
            }
            else { tbConfigDisabled.Visibility = Visibility.Hidden; }

            // Hidden keeps each tab header's layout space, unlike Collapsed. A hidden tab's
            // controls are still filled on load and still saved on OK.
            tabGeneral.Visibility = (config.HideConfigTabGeneral.Value ? Visibility.Hidden : Visibility.Visible);
            tabContactLookup.Visibility = (config.HideConfigTabContactLookup.Value ? Visibility.Hidden : Visibility.Visible);
            tabBusyCalls.Visibility = (config.HideConfigTabBusyCalls.Value ? Visibility.Hidden : Visibility.Visible);
            tabHotkeyDialer.Visibility = (config.HideConfigTabHotkeyDialer.Value ? Visibility.Hidden : Visibility.Visible);
            tabRunCmd.Visibility = (config.HideConfigTabRunCmd.Value ? Visibility.Hidden : Visibility.Visible);
            tabPOR.Visibility = (config.HideConfigTabPOR.Value ? Visibility.Hidden : Visibility.Visible);
            tabLicense.Visibility = (config.HideConfigTabLicense.Value ? Visibility.Hidden : Visibility.Visible);
        }

        #region Events
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // Values are written first, so a caller that sees DialogResult true finds config
            // already updated.
            setConfigValues();
            this.DialogResult = true;
            this.Hide();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // No value is copied into config, so it keeps what was loaded.
            this.DialogResult = false;
            this.Hide();
        }



        /// <summary>
        /// The key is checked against the domain list, so each edit of the domains rechecks the
        /// license. Only the color of the key box changes.
        /// </summary>
        private void tbSIPDomains_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckLicense();
        }

        private void tbLicenseKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckLicense();
        }

        private void tbHotkeyDialerKey_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The WPF key's enum name is parsed as a Keys member, so a key maps only when Keys
                // has a member with the same name. Otherwise Enum.Parse throws, the exception is
                // logged, and the previous key and text stay.
                pHotkeyDialerKey = (Keys)Enum.Parse(typeof(Keys), e.Key.ToString());                
                tbHotkeyDialerKey.Text = pHotkeyDialerKey.ToString();                
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm:" + ex.ToString());
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Load config values in form
        /// </summary>
        private void getConfigValues()
        {
            // Everything runs in one try, so an exception stops the filling and leaves later
            // controls as the XAML set them. Each setting follows one pattern: the value goes into
            // the control, and the control is disabled when the value's source is GPO, so a policy
            // value cannot be edited here.
            try
            {
                cbCustomBalloon.IsChecked = config.CustomBalloon.Value;
                cbCustomBalloon.IsEnabled = (config.CustomBalloon.Source != ConfigSource.GPO);

                tbCustomBalloonPosX.Text = config.CustomBalloonOffsetX.Value.ToString();
                tbCustomBalloonPosX.IsEnabled = (config.CustomBalloonOffsetX.Source != ConfigSource.GPO);

                tbCustomBalloonPosY.Text = config.CustomBalloonOffsetY.Value.ToString();
                tbCustomBalloonPosY.IsEnabled = (config.CustomBalloonOffsetY.Source != ConfigSource.GPO);

                tbCustomBalloonDisplayTime.Text = config.CustomBalloonDisplayTime.Value.ToString();
                tbCustomBalloonDisplayTime.IsEnabled = (config.CustomBalloonDisplayTime.Source != ConfigSource.GPO); 

                cbDebugLogging.IsChecked = config.DebugLogging.Value;
                cbDebugLogging.IsEnabled = (config.DebugLogging.Source != ConfigSource.GPO);

                FillcmbLanguage(config.CultureInfo);

                cbEnableContactLookup.IsChecked = config.EnableContactLookup.Value;
                cbEnableContactLookup.IsEnabled = (config.EnableContactLookup.Source != ConfigSource.GPO);

                cbEnableBusyCalls.IsChecked = config.EnableBusyCalls.Value;
                cbEnableBusyCalls.IsEnabled = (config.EnableBusyCalls.Source != ConfigSource.GPO);

                cbEnableHotkeyDialer.IsChecked = config.EnableHotkeyDialer.Value;
                cbEnableHotkeyDialer.IsEnabled = (config.EnableHotkeyDialer.Source != ConfigSource.GPO);

                cbEnableRunCmd.IsChecked = config.EnableRunCmd.Value;
                cbEnableRunCmd.IsEnabled = (config.EnableRunCmd.Source != ConfigSource.GPO);

                cbEnablePOR.IsChecked = config.EnablePOR.Value;
                cbEnablePOR.IsEnabled = (config.EnablePOR.Source != ConfigSource.GPO);              

                cbSearchKnownContact.IsChecked = config.ContactLookupSearchKnownContact.Value;
                cbSearchKnownContact.IsEnabled = (config.ContactLookupSearchKnownContact.Source != ConfigSource.GPO);

                cbCopyFoundContact.IsChecked = config.ContactLookupCopyToClipboard.Value;
                cbCopyFoundContact.IsEnabled = (config.ContactLookupCopyToClipboard.Source != ConfigSource.GPO);

                tbAPIKey.Text = config.ContactLookupTelsearchAPIKey.Value;
                tbAPIKey.IsEnabled = (config.ContactLookupTelsearchAPIKey.Source != ConfigSource.GPO);

                tbLicenseKey.Text = config.LicenseKey.Value;
                tbLicenseKey.IsEnabled = (config.LicenseKey.Source != ConfigSource.GPO);

                // Domains are joined one per line, so ["a.com","b.com"] becomes "a.com", a line
                // break, then "b.com". The empty-text check avoids a leading break and assumes the
                // box starts empty; the constructor is this private method's only caller.
                foreach (string domain in config.SIPDomains.Value)
                {
                    if (tbSIPDomains.Text != string.Empty)
                    {
                        tbSIPDomains.Text += Environment.NewLine;
                    }

                    tbSIPDomains.Text += domain;
                }

                tbSIPDomains.IsEnabled = (config.SIPDomains.Source != ConfigSource.GPO);
                
                // The stored modifier is a flag mask split across four check boxes; for example,
                // Control|Alt checks only Ctrl and Alt. One source governs all four boxes, so they
                // are enabled or disabled together.
                ModifierKeys regKeyMask = config.HotKeyDialModifier.Value;
                cbHotkeyDialerShift.IsChecked = (regKeyMask & ModifierKeys.Shift) == ModifierKeys.Shift;
                cbHotkeyDialerCtrl.IsChecked = (regKeyMask & ModifierKeys.Control) == ModifierKeys.Control;
                cbHotkeyDialerAlt.IsChecked = (regKeyMask & ModifierKeys.Alt) == ModifierKeys.Alt;
                cbHotkeyDialerWindows.IsChecked = (regKeyMask & ModifierKeys.Windows) == ModifierKeys.Windows;
                cbHotkeyDialerShift.IsEnabled = (config.HotKeyDialModifier.Source != ConfigSource.GPO);
                cbHotkeyDialerCtrl.IsEnabled = cbHotkeyDialerShift.IsEnabled;
                cbHotkeyDialerAlt.IsEnabled = cbHotkeyDialerShift.IsEnabled;
                cbHotkeyDialerWindows.IsEnabled = cbHotkeyDialerShift.IsEnabled;

                pHotkeyDialerKey = config.HotKeyDialKey.Value;
                tbHotkeyDialerKey.Text = config.HotKeyDialKey.Value.ToString();
                tbHotkeyDialerKey.IsEnabled = (config.HotKeyDialKey.Source != ConfigSource.GPO);

                tbBusyIMAnswer.Text = config.BusyIMAnswer.Value;
                tbBusyIMAnswer.IsEnabled = (config.BusyIMAnswer.Source != ConfigSource.GPO);

                #region cmbBusyRejectMode

                // The values are ModalityDisconnectReason values cast to int, and are cast back
                // when saving. A stored value outside these four leaves the combo with no
                // selection, and saving then keeps that value.
                List<ComboBoxPairs> lstRejectModes = new List<ComboBoxPairs>();

                // FindResource throws when a label key is missing, and that ends the filling
                // through the catch below.
                lstRejectModes.Add(new ComboBoxPairs(FindResource("cfgBusyRejectModeNone").ToString(), (int)ModalityDisconnectReason.None));
                lstRejectModes.Add(new ComboBoxPairs(FindResource("cfgBusyRejectModeDecline").ToString(), (int)ModalityDisconnectReason.Decline));
                lstRejectModes.Add(new ComboBoxPairs(FindResource("cfgBusyRejectModeDeclineEverywhere").ToString(), (int)ModalityDisconnectReason.DeclineEverywhere));
                lstRejectModes.Add(new ComboBoxPairs(FindResource("cfgBusyRejectModeReplyByIM").ToString(), (int)ModalityDisconnectReason.ReplyOther));

                // Each combo shows a pair's _Key label and uses its _Value integer as
                // SelectedValue, so assigning the stored reason's int selects the matching entry.
                cmbBusyRejectMode.DisplayMemberPath = "_Key";
                cmbBusyRejectMode.SelectedValuePath = "_Value";
                cmbBusyRejectMode.ItemsSource = lstRejectModes;

                cmbBusyRejectMode.SelectedValue = (int)config.BusyDisconnectReason.Value;
                cmbBusyRejectMode.IsEnabled = (config.BusyDisconnectReason.Source != ConfigSource.GPO);

                // All three combos share the one list, so direct, delegated and forwarded calls
                // offer the same four choices with the same labels.
                cmbBusyRejectModeDelegate.DisplayMemberPath = "_Key";
                cmbBusyRejectModeDelegate.SelectedValuePath = "_Value";
                cmbBusyRejectModeDelegate.ItemsSource = lstRejectModes;

                cmbBusyRejectModeDelegate.SelectedValue = (int)config.BusyDisconnectReasonDelegated.Value;
                cmbBusyRejectModeDelegate.IsEnabled = (config.BusyDisconnectReasonDelegated.Source != ConfigSource.GPO);

                cmbBusyRejectModeForward.DisplayMemberPath = "_Key";
                cmbBusyRejectModeForward.SelectedValuePath = "_Value";
                cmbBusyRejectModeForward.ItemsSource = lstRejectModes;

                cmbBusyRejectModeForward.SelectedValue = (int)config.BusyDisconnectReasonForwarded.Value;
                cmbBusyRejectModeForward.IsEnabled = (config.BusyDisconnectReasonForwarded.Source != ConfigSource.GPO);
                #endregion

            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }
        /// <summary>
        /// Save config values from form to xml config
        /// </summary>
        private void setConfigValues()
        {
            // Assignments run in order inside one try. If one throws, every later value is left
            // unassigned and earlier ones stay set. Text that is not a number keeps the stored value.
            try
            {
                config.CustomBalloon.Value = (bool)cbCustomBalloon.IsChecked;
                config.EnableContactLookup.Value = (bool)cbEnableContactLookup.IsChecked;
                config.EnableBusyCalls.Value = (bool)cbEnableBusyCalls.IsChecked;
                config.EnableHotkeyDialer.Value = (bool)cbEnableHotkeyDialer.IsChecked;
                config.ContactLookupSearchKnownContact.Value = (bool)cbSearchKnownContact.IsChecked;
                config.ContactLookupCopyToClipboard.Value = (bool)cbCopyFoundContact.IsChecked;
                config.ContactLookupTelsearchAPIKey.Value = tbAPIKey.Text;
                if (int.TryParse(tbCustomBalloonPosX.Text, out int intPosX)) { config.CustomBalloonOffsetX.Value = intPosX; }
                if (int.TryParse(tbCustomBalloonPosY.Text, out int intPosY)) { config.CustomBalloonOffsetY.Value = intPosY; }
                if (int.TryParse(tbCustomBalloonDisplayTime.Text, out int intDisplayTime)) { config.CustomBalloonDisplayTime.Value = intDisplayTime; }
                config.DebugLogging.Value = (bool)cbDebugLogging.IsChecked;

                // Index 0 is the "(System)" entry that FillcmbLanguage adds first. Choosing it
                // saves the current culture itself rather than a marker, so on a later load it
                // shows as "(System)" only while that culture still matches.
                if (cmbLanguage.SelectedIndex == 0) { config.CultureInfo.Value = CultureInfo.CurrentCulture; }
                else
                {
                    // Every entry after index 0 was added as a CultureInfo, so the cast holds for
                    // those selections.
                    config.CultureInfo.Value = (CultureInfo)cmbLanguage.SelectedItem;
                }

                config.LicenseKey.Value = tbLicenseKey.Text;

                // The text is split on the platform line break and on a bare "\n", with empty
                // entries dropped. Two domains separated by a blank line therefore give two
                // entries, and spaces around a name are kept. CheckLicense splits the same way, so
                // the saved list is the one the key was checked against.
                string[] domainListStr = tbSIPDomains.Text.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);

                config.SIPDomains.Value = domainListStr;

                // The four boxes are OR-ed back into one mask. For example, Shift and Windows
                // checked gives Shift|Windows, and no box checked gives None.
                config.HotKeyDialModifier.Value = (cbHotkeyDialerShift.IsChecked == true ? ModifierKeys.Shift : ModifierKeys.None) |
                            (cbHotkeyDialerAlt.IsChecked == true ? ModifierKeys.Alt : ModifierKeys.None) |
                            (cbHotkeyDialerCtrl.IsChecked == true ? ModifierKeys.Control : ModifierKeys.None) |
                            (cbHotkeyDialerWindows.IsChecked == true ? ModifierKeys.Windows : ModifierKeys.None);
                config.HotKeyDialKey.Value = pHotkeyDialerKey;

                // A combo with no selection (a stored reason that is not listed) keeps the stored reason.
                if (cmbBusyRejectMode.SelectedItem != null) { config.BusyDisconnectReason.Value = (ModalityDisconnectReason)((ComboBoxPairs)cmbBusyRejectMode.SelectedItem)._Value; }
                if (cmbBusyRejectModeDelegate.SelectedItem != null) { config.BusyDisconnectReasonDelegated.Value = (ModalityDisconnectReason)((ComboBoxPairs)cmbBusyRejectModeDelegate.SelectedItem)._Value; }
                if (cmbBusyRejectModeForward.SelectedItem != null) { config.BusyDisconnectReasonForwarded.Value = (ModalityDisconnectReason)((ComboBoxPairs)cmbBusyRejectModeForward.SelectedItem)._Value; }
                config.BusyIMAnswer.Value = tbBusyIMAnswer.Text;

                config.EnableRunCmd.Value = (bool)cbEnableRunCmd.IsChecked;
                config.EnablePOR.Value = (bool)cbEnablePOR.IsChecked;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }

        /// <summary>
        /// Lists "(System)" at index 0, then one culture for each merged resource dictionary of the
        /// application, and selects the entry that matches the stored culture.
        /// </summary>
        private void FillcmbLanguage(ConfigCultureInfo selectedCultureInfo)
        {
            try
            {
                cmbLanguage.Items.Add("(System)");
                foreach (var item in Application.Current.Resources.MergedDictionaries)
                {
                    string cultureName = item.Source.ToString();
                    // The culture name comes from the dictionary's source path. The text after the
                    // last dot is cut off, then the part after the dot before it is kept, so a
                    // source ending "Strings.de-CH.xaml" gives "de-CH".
                    cultureName = cultureName.Substring(0, cultureName.LastIndexOf("."));
                    cultureName = cultureName.Substring(cultureName.LastIndexOf(".") + 1);
                    // A name that is not a known culture makes this constructor throw. That ends
                    // the loop, so later dictionaries are not listed.
                    CultureInfo cultureItem = new CultureInfo(cultureName);
                    cmbLanguage.Items.Add(cultureItem);
                    if (cultureName == selectedCultureInfo.Value.Name ) { cmbLanguage.SelectedItem = cultureItem; }
                }

                // A stored culture equal to the current culture selects "(System)" instead,
                // overriding the match above. This mirrors setConfigValues, which saves "(System)"
                // as the current culture.
                if (selectedCultureInfo.Value.Name == CultureInfo.CurrentCulture.Name) { cmbLanguage.SelectedIndex = 0; }

            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }

        /// <summary>
        /// Colors the key box red when config.IsLicensed rejects the typed key for the typed
        /// domains and black when it accepts them, and returns the same verdict. The text-changed
        /// handlers ignore that return value. If anything throws, the method returns false and
        /// leaves the color as it was.
        /// </summary>
        private bool CheckLicense()
        {
            bool ret = false;

            try
            {
                string[] domainListStr = tbSIPDomains.Text.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (!config.IsLicensed(domainListStr, tbLicenseKey.Text))
                {
                    tbLicenseKey.Foreground = (SolidColorBrush)Brushes.Red;
                    ret = false;
                }
                else
                {
                    tbLicenseKey.Foreground = (SolidColorBrush)Brushes.Black;
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
            return ret;
        }
        #endregion

        private void cmdDatasource_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens modally, so this handler waits until it closes and does not read
            // its result. An exception from creating or showing it is logged here rather than
            // passed on to WPF.
            try
            {
                ConfigFormDatasource win = new ConfigFormDatasource();
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }

        private void cmdRunCmdEditItems_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigFormRunCmd win = new ConfigFormRunCmd();
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }

        private void cmdConfigLDAP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigFormLDAP ldapDlg = new ConfigFormLDAP();
                ldapDlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }

        private void cmdPOREditItems_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Modal like the other buttons, so this form stays blocked until the editor
                // closes.
                ConfigFormPOR win = new ConfigFormPOR();
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }

    }
}
