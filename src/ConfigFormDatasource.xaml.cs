/*
 * Dialog that lists the configured contact-lookup rules for editing and writes them back on OK. On
 * open it parses each rule string into a ContactLookupSource, numbers them 10, 20, 30 in list
 * order, and binds them to the form together with the choice of sources. OK sorts the bound list
 * by Order, turns each item back into the rule string format and assigns the array to the rule
 * setting. Cancel closes without touching the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;


namespace RalbeTo
{
    public partial class ConfigFormDatasource
    {
	Configuration config;

	public ConfigFormDatasource()
	{
            try {
		InitializeComponent();
		config = new Configuration();

                cmbDatasource.ItemsSource = LoadContactLookupSourceEnum();
                ContactLookupSources.ItemsSource = LoadContactLookupSource();

                // Turn off save if config was received from GPO
                cmdOk.IsEnabled = config.ContactLookupPatterns.Source != ConfigSource.GPO;
            }
            catch (Exception ex) {
                Logger.Log("Config Datasource: " + ex.ToString());
            }
        }

        private List<ContactLookupSource> LoadContactLookupSource()
        {
            var contactLookupSources = new List<ContactLookupSource>();

            try {
                int iOrder = 0;

                foreach (var ContactLookupPattern in config.ContactLookupPatterns.Value)
                {
                    // Order counts in steps of 10, so three rules get 10, 20 and 30. The step
                    // comes before the try, so a rule that fails to parse still uses up its
                    // number.
                    iOrder = iOrder  + 10;
                    // A pattern that cannot be parsed is logged and skipped; the later ones load.
                    try {
                        // A null entry fails here as well, because Regex.Split rejects null input,
                        // and is logged and skipped like any malformed rule.
                        ContactLookupSource objSource = ContactLookupSource.Parse(ContactLookupPattern, config);
                        objSource.Order = iOrder;
                        contactLookupSources.Add(objSource);
                    }
                    catch (Exception ex) {
                        Logger.Log("Config Datasource: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex) {
                Logger.Log("Config Datasource: " + ex.ToString());
            }

            return contactLookupSources;
        }

        private string[] SaveContactLookupSource(List<ContactLookupSource> ContactLookupPatterns)
        {
            // The array is sized to the list. If building the strings throws part-way, the
            // remaining slots stay null and the partly filled array is still returned.
            string[] outputStrings = new string[ContactLookupPatterns.Count];
            try {
                int i = 0;
                // Sorting by Order lets changed Order values decide the saved sequence. The LINQ
                // sort is stable, so equal values keep their list order.
                foreach (var contactLookupSource in ( from o in ContactLookupPatterns orderby o.Order select o ).ToList())
                {

                    // For example, LDAP with RegExp "^0", CutDigits 3 and Replace "$0" gives
                    // 2:"^0":3:"$0". ContactLookupSource.Parse splits this on colons outside
                    // quotes and strips the quotes again.
                    outputStrings[i] = "" + (int)contactLookupSource.Source + ":\"" + contactLookupSource.RegExp 
                        + "\":" + contactLookupSource.CutDigits + ":\"" + contactLookupSource.Replace + "\"";
                    i++;
                }
            }
            catch (Exception ex) {
                Logger.Log("Config Datasource: " + ex.ToString());
            }
            return outputStrings;
        }

        private List<ContactLookupSourceEnum> LoadContactLookupSourceEnum()
        {
            // Only these two sources are offered for selection. Rules holding other enum values
            // still load, because Parse casts any number.
            return new List<ContactLookupSourceEnum> {
            new ContactLookupSourceEnum {Key = ContactLookup.DatasourceType.TelSearchCH, Value = "tel.search.ch"},
            new ContactLookupSourceEnum {Key = ContactLookup.DatasourceType.LDAP, Value = "LDAP"}};
        }
	        
	private void cmdOk_Click(object sender, RoutedEventArgs e)
	{
            // Assumes ItemsSource is still the List bound in the constructor, which is the list
            // the user has edited.
            config.ContactLookupPatterns.Value = SaveContactLookupSource((List<ContactLookupSource>)ContactLookupSources.ItemsSource);
            this.DialogResult = true;
            this.Close();
	}

	private void cmdCancel_Click(object sender, RoutedEventArgs e)
	{
            this.DialogResult = false;
            this.Close();
        }
    }
}
