using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace RalbeTo
{
    /// <summary>
    /// The program's invisible main window: it holds the tray icon and its menu, and talks to the
    /// Lync client.
    /// </summary>
    public partial class MainWindow : Window
    {
        private Configuration config;
        private LyncClient objLyncClient;
        private CallHistory objCallHistory = new CallHistory();

        public MainWindow()
        {
            InitializeComponent();
            try
            {
                config = new Configuration();
                ApplyConfiguration();

                tbIcon.DataContext = config;
                tbIcon.Icon = Properties.Resources.Disconnected;
                tbIcon.ForceCreate(false);

                ConnectLyncClient();
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies the settings that act at once: logging and the UI culture.
        /// </summary>
        private void ApplyConfiguration()
        {
            Logger.LoggingEnabled = config.DebugLogging.Value;
            App.SelectCulture(config.CultureInfo.Value);
        }

        #region Lync client
        private void ConnectLyncClient()
        {
            try
            {
                objLyncClient = LyncClient.GetClient();
                objLyncClient.StateChanged += LyncClient_StateChanged;
                objLyncClient.ConversationManager.ConversationAdded += ConversationManager_ConversationAdded;
                ShowClientState();
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: The Lync client cannot be reached: " + ex.ToString());
                tbIcon.Icon = Properties.Resources.Warning;
            }
        }

        /// <summary>
        /// Tray icon by the client's state: Disconnected until signed in, Connected when signed in,
        /// Active while an audio call is connected, Warning when the client cannot be read.
        /// </summary>
        private void ShowClientState()
        {
            try
            {
                if (objLyncClient.State != ClientState.SignedIn)
                {
                    tbIcon.Icon = Properties.Resources.Disconnected;
                }
                else if (objLyncClient.ConversationManager.Conversations.Any(c => c.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connected))
                {
                    tbIcon.Icon = Properties.Resources.Active;
                }
                else
                {
                    tbIcon.Icon = Properties.Resources.Connected;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: The Lync client cannot be read: " + ex.ToString());
                tbIcon.Icon = Properties.Resources.Warning;
            }
        }

        private void LyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            try
            {
                Logger.Log("Lync client state: " + e.NewState.ToString());
                Dispatcher.BeginInvoke(new Action(ShowClientState));
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void ConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            try
            {
                e.Conversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += AVModality_ModalityStateChanged;
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void AVModality_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(ShowClientState));
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        /// <summary>
        /// Places an audio call through the Lync client. A sip: or tel: URI is dialled as it is,
        /// a bare number as a tel: URI.
        /// </summary>
        public void CreateConversation(string number)
        {
            try
            {
                string strUri = number.Trim().Replace(" ", "");
                if (!strUri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) && !strUri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
                {
                    strUri = "tel:" + strUri;
                }
                Logger.Log("CreateConversation: " + strUri);

                Conversation objConversation = objLyncClient.ConversationManager.AddConversation();
                objConversation.AddParticipant(objLyncClient.ContactManager.GetContactByUri(strUri));
                Modality objAVModality = objConversation.Modalities[ModalityTypes.AudioVideo];
                objAVModality.BeginConnect(ar => objAVModality.EndConnect(ar), null);
            }
            catch (Exception ex)
            {
                Logger.Log("CreateConversation: " + ex.ToString());
            }
        }
        #endregion

        #region Tray menu
        /// <summary>
        /// The busy behaviour a Busy calls item stands for; Ignore is the voice mail.
        /// </summary>
        private BusyBehaviorType BusyBehaviorOf(object objMenuItem)
        {
            if (objMenuItem == miBusyCallsBusy) return BusyBehaviorType.Busy;
            if (objMenuItem == miBusyCallsIgnore) return BusyBehaviorType.VoiceMail;
            if (objMenuItem == miBusyCallsForward) return BusyBehaviorType.Forward;
            return BusyBehaviorType.None;
        }

        /// <summary>
        /// The check marks show the settings as they are when the menu opens.
        /// </summary>
        private void cmTray_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                miRunCmd.IsChecked = config.EnableRunCmd.Value;
                BusyBehaviorType objBusyBehavior = config.BusyBehavior.Value;
                foreach (MenuItem objItem in new[] { miBusyCallsNone, miBusyCallsBusy, miBusyCallsIgnore, miBusyCallsForward })
                {
                    objItem.IsChecked = BusyBehaviorOf(objItem) == objBusyBehavior;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void miCallHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Call back casts Owner to MainWindow to dial.
                CallHistoryForm win = new CallHistoryForm(objCallHistory.Items);
                win.Owner = this;
                win.Show();
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void miRunCmd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                config.EnableRunCmd.Value = miRunCmd.IsChecked;
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void miBusyCalls_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                config.BusyBehavior.Value = BusyBehaviorOf(sender);
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void miBusyCallsTarget_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ContactSearchForm win = new ContactSearchForm();
                win.Owner = this;
                win.contactEnpoint = config.BusyContactURI.Value;
                if (win.ShowDialog() == true)
                {
                    config.BusyContactURI.Value = win.contactEnpoint;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void miConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigForm win = new ConfigForm();
                if (win.ShowDialog() == true)
                {
                    ApplyConfiguration();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AboutForm win = new AboutForm(this);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }
        #endregion
    }
}
