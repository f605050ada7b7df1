/*
 * Dialog for entering a number to dial, with an optional address lookup. The number lives in the
 * text box, which NumberToDial reads and writes. OK and Cancel only set DialogResult, and setting
 * it closes a dialog opened with ShowDialog. Lookup runs ContactLookup.Search on the typed text
 * and shows either the found address or a not-found text from the resources.
 */
using System;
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
            // The setting is read once when the dialog is built, so a later change only takes
            // effect in a new dialog.
            if (!config.EnableContactLookup.Value) { btnLookup.IsEnabled = false;}
            tbNumber.Focus();
        }

        public HotkeyDialForm(string numberToDial) : this()
        {
            // this() has already run, so the text box exists before the number is placed in it.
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
        /// Looks the number up through the configured rules and shows the result.
        /// </summary>
        private void btnLookup_Click(object sender, RoutedEventArgs e)
        {
            string strAddress = FindResource("ContactLookupNoAddressFound").ToString();
            try
            {
                // Runs on the UI thread, so the dialog waits until every tried source has
                // answered.
                Address objAddress = ContactLookup.Search(config, tbNumber.Text);
                if (objAddress.IsFound)
                {
                    strAddress = AddressText(objAddress);
                }
            }
            catch (Exception ex)
            {
                // After an error the not-found text prepared above is shown.
                Logger.Log(ex.ToString());
            }

            tbAddress.Text = strAddress;
            tbAddress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The text shown for a found address: the address, a line when digits were cut, and the
        /// data source.
        /// </summary>
        internal static string AddressText(Address objAddress)
        {
            string strAddress = objAddress.GetFullAddress;
            // Quality counts the digits cut before a match. For example, a match found after
            // cutting two digits has Quality 2 and gets the not-exact line.
            if (objAddress.Quality > 0)
            {
                strAddress = strAddress + "\r\n" + Application.Current.FindResource("ContactLookupNoExactMatch").ToString();
            }

            // Add datasource
            strAddress = strAddress + "\r\n" + Application.Current.FindResource("ContactLookupDataSource").ToString() + " " + objAddress.DataSource;
            return strAddress;
        }

    }
}
