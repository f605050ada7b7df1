/*
 * Shows the LDAP contact lookup settings in a dialog and copies edits back into a Configuration
 * object. The constructor creates config, then getConfigValues fills six controls through the
 * FillConfigValues overloads, one for each control and value type, and disables every control
 * whose value comes from GPO. The OK handler runs setConfigValues and closes with true; Cancel
 * closes with false and leaves config untouched. Every step logs its exceptions instead of
 * throwing, so the dialog still opens when loading fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.DirectoryServices;

namespace RalbeTo
{
    public partial class ConfigFormLDAP : Window
    {
        private Configuration config;

        public ConfigFormLDAP()
        {
            try
            {
                InitializeComponent();

                // config must exist before getConfigValues, since every fill reads from it; if
                // creating it throws, the catch skips the fill and the fields stay empty.
                config = new Configuration();
                getConfigValues();

                // Only OK is disabled, so Cancel still closes the dialog when user configuration
                // is turned off.
                if (config.DisableUserConfig.Value) cmdOk.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Logger.Log("Config LDAP: " + ex.ToString());
            }

        }

        /* === Event Handlers === */
        #region Event Handlers

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // Values are copied into config before closing. A failure there is logged inside
            // setConfigValues, and the dialog still returns true. A port that is not a number
            // keeps the stored port.
            setConfigValues();

            // Setting DialogResult closes a window shown with ShowDialog, and throws if the window
            // was opened with Show.
            this.DialogResult = true;
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }


        #endregion

        private void getConfigValues()
        {
            try
            {
                FillConfigValues(tbLDAPServer, config.ContactLookupLDAPServer);
                // The port is a ConfigInt, so this calls the overload that shows the number as
                // text.
                FillConfigValues(tbLDAPServerPort, config.ContactLookupLDAPServerPort);
                FillConfigValues(tbLDAPUser, config.ContactLookupLDAPUser);
                // tbLDAPPassword is a PasswordBox, so overload resolution picks the PasswordBox
                // version and the value goes into Password, not Text.
                FillConfigValues(tbLDAPPassword, config.ContactLookupLDAPPassword);
                FillConfigValues(tbLDAPBaseDN, config.ContactLookupLDAPBaseDN);
                FillConfigValues(tbLDAPFilter, config.ContactLookupLDAPFilter);
            }
            catch (Exception ex)
            {
                Logger.Log("Config LDAP: " + ex.ToString());
            }

        }

        private void setConfigValues()
        {
            try
            {
                config.ContactLookupLDAPServer.Value = tbLDAPServer.Text;
                // Port text that is not a number keeps the stored port; the fields after it are
                // still saved.
                if (Int32.TryParse(tbLDAPServerPort.Text, out int intPort)) { config.ContactLookupLDAPServerPort.Value = intPort; }
                config.ContactLookupLDAPUser.Value = tbLDAPUser.Text;
                config.ContactLookupLDAPPassword.Value = tbLDAPPassword.Password;
                config.ContactLookupLDAPBaseDN.Value = tbLDAPBaseDN.Text;
                config.ContactLookupLDAPFilter.Value = tbLDAPFilter.Text;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception ConfigForm: " + ex.ToString());
            }
        }

        private void FillConfigValues(TextBox objTextBox, ConfigString objValue)
        {
            try
            {
                objTextBox.Text = objValue.Value;
                // A GPO value stays visible but read-only; setConfigValues still copies the
                // unchanged box back.
                objTextBox.IsEnabled = objValue.Source == ConfigSource.GPO ? false : true;
            }
            catch (Exception ex)
            {
                Logger.Log("Config LDAP: " + ex.ToString());
            }
        }
        private void FillConfigValues(TextBox objTextBox, ConfigInt objValue)
        {
            try
            {
                objTextBox.Text = objValue.Value.ToString();
                objTextBox.IsEnabled = objValue.Source == ConfigSource.GPO ? false : true;
            }
            catch (Exception ex)
            {
                Logger.Log("Config LDAP: " + ex.ToString());
            }
        }
        private void FillConfigValues(PasswordBox objPasswordBox, ConfigString objValue)
        {
            try
            {
                objPasswordBox.Password = objValue.Value;
                objPasswordBox.IsEnabled = objValue.Source == ConfigSource.GPO ? false : true;
            }
            catch (Exception ex)
            {
                Logger.Log("Config LDAP: " + ex.ToString());
            }
        }
    }
}
