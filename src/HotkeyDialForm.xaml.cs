using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace RalbeTo
{
    
    public partial class HotkeyDialForm
    {
        Configuration config;
        public HotkeyDialForm()
        {
            InitializeComponent();
            config = new Configuration();
            if (!config.EnableContactLookup.Value) { btnLookup.IsEnabled = false;}
            tbNumber.Focus();
        }

        public HotkeyDialForm(string numberToDial) : this()
        {
            this.NumberToDial = numberToDial;
        }

        public string NumberToDial
        {
            get { return tbNumber.Text; }
            set { tbNumber.Text = value; }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        /// <summary>
        /// Tries each configured rule in order; the first matching rule whose source finds an
        /// address wins.
        /// </summary>
        private void btnLookup_Click(object sender, RoutedEventArgs e)
        {
            string strAddress = FindResource("ContactLookupNoAddressFound").ToString();
            try
            {
                // Set search string
                Address objAddress = new Address(); // Save data here
                ContactLookup cl = null;            // Lookup object
                string strSearchString = tbNumber.Text;   // Prepared SearchString
                int iCutDigits = 0;

                // Run through the regex definitions
                strSearchString = strSearchString.Replace(" ", "");

                foreach ( var ContactLookupPattern in config.ContactLookupPatterns.Value )
                {
                    // Same pattern format and parsing as the datasource config dialog.
                    string[] strRegexArray = Regex.Split(ContactLookupPattern, @"\:(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)");

                    for (int i = 0; i <= strRegexArray.Length - 1; i++)
                    {
                        if (strRegexArray[i].Substring(0, 1) == "\"")
                        {
                            strRegexArray[i] = strRegexArray[i].Substring(1, strRegexArray[i].Length - 2);
                        }
                    }

                    // Create ContactLookupSource-Types
                    ContactLookup.DatasourceType dsContactLookupSource = (ContactLookup.DatasourceType)Convert.ToInt32(strRegexArray[0]);
                    string strRegEx = strRegexArray[1];
                    string strRegExReplace = "$0";

                    // Cut off
                    if (strRegexArray.Length < 3)
                    {
                        // iCutDigits is set anew for every rule, so one rule's value never carries
                        // over.
                        iCutDigits = config.ContactLookupCutDigits.Value;
                    }
                    else
                    {
                        iCutDigits = Convert.ToInt32(strRegexArray[2]);
                    }

                    if (strRegexArray.Length > 3)
                    {
                        strRegExReplace = strRegexArray[3];
                    }


                    // if datasource-pattern matches
                    // build lookup class and search
                    Regex regex = new Regex(strRegEx);
                    // Non-matching rules are skipped; matching rules that find nothing fall
                    // through to the next one.
                    if (regex.IsMatch(strSearchString))
                    {
                        // Create object
                        switch (dsContactLookupSource)
                        {
                            case ContactLookup.DatasourceType.TelSearchCH:
                                cl = new ContactLookupWeb(config.ContactLookupTelsearchAPIKey.Value);
                                break;
                            case ContactLookup.DatasourceType.KlicktelDE:
                                cl = new ContactLookupKlicktel(config.ContactLookupKlicktelAPIKey.Value);
                                break;
                            case ContactLookup.DatasourceType.LDAP:
                                cl = new ContactLookupLDAP(config.ContactLookupLDAPServer.Value, config.ContactLookupLDAPServerPort.Value, config.ContactLookupLDAPBaseDN.Value, config.ContactLookupLDAPUser.Value, config.ContactLookupLDAPPassword.Value, config.ContactLookupLDAPFilter.Value);
                                break;
                            case ContactLookup.DatasourceType.TwixTel:
                                cl = new ContactLookupTwixtel(config.ContactLookupTwixTelPath.Value);
                                break;
                        }
                        // The number is rewritten by the rule before searching, for example a
                        // replace of "0$1" on a matched group.
                        string strSearchStringPattern = regex.Replace(strSearchString, strRegExReplace);
                        // cl stays null for a source value outside the switch; the resulting
                        // exception is logged and the "no address" text is shown.
                        objAddress = cl.Search(strSearchStringPattern, iCutDigits);
                        if (objAddress.IsFound) break;
                    }
                }

                // Generate output
                if (objAddress.IsFound)
                {
                    strAddress = objAddress.GetFullAddress;
                    // Quality above 0 means trailing digits were removed, so the hit may be a
                    // neighbouring number.
                    if (objAddress.Quality > 0)
                    {
                        strAddress = strAddress + "\r\n" + FindResource("ContactLookupNoExactMatch").ToString();
                    }

                    // Add datasource
                    strAddress  = strAddress + "\r\n" + FindResource("ContactLookupDataSource").ToString() + " " + objAddress.DataSource;
                }
            } // try 
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }

            // The result box is always shown, with the not-found text when no rule produced an
            // address.
            tbAddress.Text = strAddress;
            tbAddress.Visibility = Visibility.Visible;
        }

    }
}
