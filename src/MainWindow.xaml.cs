using System;
using System.Windows;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace RalbeTo
{
    /// <summary>
    /// The program's invisible main window: it holds the tray icon and talks to the Lync client.
    /// </summary>
    public partial class MainWindow : Window
    {
        private LyncClient objLyncClient;

        public MainWindow()
        {
            InitializeComponent();
            try
            {
                tbIcon.ForceCreate(false);
                objLyncClient = LyncClient.GetClient();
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
    }
}
