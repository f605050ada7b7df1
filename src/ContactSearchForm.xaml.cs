/*
 * Dialog that asks for a contact endpoint; a caller may set contactEndpoint before showing it to
 * prefill the box, and reads it back after a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.DirectoryServices;

namespace RalbeTo
{
    public partial class ContactSearchForm : Window
    {
        public string contactEndpoint = string.Empty;

        public ContactSearchForm()
        {
            InitializeComponent();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // Only OK copies the text, so after Cancel contactEndpoint keeps its earlier value.
            contactEndpoint = dfContactEndpoint.Text;

            this.DialogResult = true;
        }
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(contactEndpoint))
            {
                dfContactEndpoint.Text = contactEndpoint;
            }
            else
            {
                dfContactEndpoint.Text = string.Empty;
            }
        }
    }
}
