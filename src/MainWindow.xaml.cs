/*
 * Runs the tray window that follows the Lync client and acts on audio calls. On start it applies
 * the settings, creates the tray icon, subscribes to the client's state and new-conversation
 * events, and listens for arguments from a second launch. Every audio modality's state change goes
 * through OnAVModalityState. That method tracks which conversations rang here, runs the configured
 * commands and, for a ringing call, picks a reaction from presence rules or busy handling, records
 * it in the call history and may look the caller up on a task. Numbers from the hotkey or a second
 * launch pass through NormalizeNumber to CreateConversation. Client event handlers queue icon,
 * history and balloon work on the window's dispatcher, and every access to lstIncomingCalls takes
 * its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows.Input;
using RalbeTo.Hotkey;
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
        /// <summary>
        /// Also the tray icon's data context. Most values are read when each event is handled, so a
        /// change takes effect on the next call. Logging, culture and the hotkey are the exception:
        /// they are applied only through ApplyConfiguration.
        /// </summary>
        private Configuration config;
        /// <summary>
        /// Stays null when GetClient throws in ConnectLyncClient. Later uses then throw, and each
        /// method's own catch logs the exception.
        /// </summary>
        private LyncClient objLyncClient;
        /// <summary>
        /// Items are added only through the dispatcher, on the UI thread.
        /// </summary>
        private CallHistory objCallHistory = new CallHistory();
        /// <summary>
        /// Conversations whose audio call reached Notified, until Disconnected. Membership is what
        /// tells incoming from outgoing in RunCommand and OtherPartyUri.
        /// </summary>
        private HashSet<Conversation> lstIncomingCalls = new HashSet<Conversation>();
        /// <summary>
        /// Null while the hotkey dialer is off or the last registration threw.
        /// </summary>
        private HotKey objHotKey;

        public MainWindow()
        {
            InitializeComponent();
            // A failure anywhere below is only logged, and the steps after it are skipped. For
            // example, if Configuration throws, the tray icon is never created.
            try
            {
                config = new Configuration();
                ApplyConfiguration();

                tbIcon.DataContext = config;
                // This holds only until ConnectLyncClient reads the real state or sets Warning.
                tbIcon.Icon = Properties.Resources.Disconnected;
                tbIcon.ForceCreate(false);

                ConnectLyncClient();
                // Subscribed after the client is attached, so a dial from a second launch finds
                // objLyncClient already assigned or its failure logged.
                App.SingleInstance.ArgumentsReceived += SingleInstance_ArgumentsReceived;
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies the settings that act at once: logging, the UI culture and the hotkey.
        /// </summary>
        private void ApplyConfiguration()
        {
            Logger.LoggingEnabled = config.DebugLogging.Value;
            App.SelectCulture(config.CultureInfo.Value);
            // RegisterHotKey disposes any earlier registration first, so calling this again after
            // the config dialog does not register twice.
            RegisterHotKey();
        }

        #region Hotkey dialer
        /// <summary>
        /// Registers HotKeyDialModifier + HotKeyDialKey while EnableHotkeyDialer is set, replacing
        /// an earlier registration.
        /// </summary>
        private void RegisterHotKey()
        {
            try
            {
                // Disposing before the enabled check means that turning the dialer off, or
                // changing the key, releases the old combination even if the new registration
                // throws.
                if (objHotKey != null)
                {
                    objHotKey.Dispose();
                    objHotKey = null;
                }
                if (!config.EnableHotkeyDialer.Value) return;

                // If the HotKey constructor throws, objHotKey stays null and the failure is only
                // logged.
                objHotKey = new HotKey(config.HotKeyDialModifier.Value, config.HotKeyDialKey.Value, this);
                objHotKey.HotKeyPressed += HotKey_HotKeyPressed;
            }
            catch (Exception ex)
            {
                Logger.Log("RegisterHotKey: " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies the selection of the foreground application to the clipboard (Ctrl+C) and dials
        /// it.
        /// </summary>
        private void HotKey_HotKeyPressed(object sender, EventArgs e)
        {
            try
            {
                // Order matters: Ctrl down, C down, C up, Ctrl up. This way the foreground
                // application sees C while Ctrl is held, as a real Ctrl+C.
                byte bytControl = (byte)KeyInterop.VirtualKeyFromKey(Key.LeftCtrl);
                byte bytC = (byte)KeyInterop.VirtualKeyFromKey(Key.C);
                HotKeyWinApi.keybd_event(bytControl, 0, 0, UIntPtr.Zero);
                HotKeyWinApi.keybd_event(bytC, 0, 0, UIntPtr.Zero);
                HotKeyWinApi.keybd_event(bytC, 0, HotKeyWinApi.KeyEventKeyUp, UIntPtr.Zero);
                HotKeyWinApi.keybd_event(bytControl, 0, HotKeyWinApi.KeyEventKeyUp, UIntPtr.Zero);
                // The foreground application copies on its own thread.
                Thread.Sleep(200);

                // Clipboard.GetText gives an empty string when the clipboard holds no text. In
                // that case an empty number goes on to the prompt or to CreateConversation.
                DialNumber(Clipboard.GetText());
            }
            catch (Exception ex)
            {
                Logger.Log("HotKeyPressed: " + ex.ToString());
            }
        }

        /// <summary>
        /// A second launch's argument is dialled like the hotkey's selection, on the UI thread.
        /// </summary>
        private void SingleInstance_ArgumentsReceived(object sender, GenericEventArgs<string> e)
        {
            try
            {
                Logger.Log("Argument from a second instance: " + e.Data);
                // DialNumber may open the prompt dialog, so it is queued on the window's
                // dispatcher instead of running in the event's context.
                Dispatcher.BeginInvoke(new Action(() => DialNumber(e.Data)));
            }
            catch (Exception ex)
            {
                Logger.Log("ArgumentsReceived: " + ex.ToString());
            }
        }

        /// <summary>
        /// Normalizes the text and dials it, after the dial prompt when HotKeyDialPrompt is set.
        /// </summary>
        private void DialNumber(string strText)
        {
            try
            {
                string strNumber = NormalizeNumber(strText);
                // With the prompt on, the user may edit the number or cancel. A null or false
                // dialog result dials nothing.
                if (config.HotKeyDialPrompt.Value)
                {
                    HotkeyDialForm win = new HotkeyDialForm(strNumber);
                    if (win.ShowDialog() != true) return;
                    strNumber = win.NumberToDial;
                }
                // CreateConversation adds the tel: scheme when the text has neither sip: nor tel:.
                CreateConversation(strNumber);
            }
            catch (Exception ex)
            {
                Logger.Log("DialNumber: " + ex.ToString());
            }
        }

        /// <summary>
        /// Applies the HotKeyDialNormalization entries (regex:replacement) in order, then puts the
        /// country code in place of a single leading 0.
        /// </summary>
        private string NormalizeNumber(string strText)
        {
            // Null becomes empty. Each entry works on the output of the one before, so the order
            // of HotKeyDialNormalization matters.
            string strNumber = (strText ?? string.Empty).Trim();
            foreach (string strEntry in config.HotKeyDialNormalization.Value)
            {
                try
                {
                    // Split on colons outside quotes and unquoted, as the other lists are.
                    string[] strFields = Regex.Split(strEntry, @"\:(?=(?:[^\""]*\""[^\""]*\"")*[^\""]*$)");
                    // Example: the entry "(\d):(\d)":$1$2 splits only at its last colon, because
                    // the first colon has an odd number of quotes after it. That gives the pattern
                    // (\d):(\d) once the quotes are stripped, and $1$2 as the replacement.
                    for (int i = 0; i <= strFields.Length - 1; i++)
                    {
                        if (strFields[i].StartsWith("\""))
                        {
                            // This cuts the first and last character, taking the field to end in a
                            // quote. A field that is a lone quote throws here, and the catch below
                            // skips just that entry.
                            strFields[i] = strFields[i].Substring(1, strFields[i].Length - 2);
                        }
                    }
                    // Only the first two fields count. An entry with no colon deletes whatever its
                    // pattern matches. An invalid pattern throws and skips only that entry.
                    strNumber = Regex.Replace(strNumber, strFields[0], strFields.Length > 1 ? strFields[1] : string.Empty);
                }
                catch (Exception ex)
                {
                    Logger.Log("HotkeyDialNormalization: " + ex.ToString());
                }
            }
            // The look-ahead matches a single leading zero only. For example, "0441234567" is
            // changed, while "0041441234567" is left as an international number.
            if (Regex.IsMatch(strNumber, "^0(?!0)"))
            {
                strNumber = config.HotKeyDialCountryCode + strNumber.Substring(1);
            }
            Logger.Log("Normalized number: " + strText + " -> " + strNumber);
            return strNumber;
        }
        #endregion

        #region Lync client
        /// <summary>
        /// If GetClient or a subscription throws, the Warning icon stays and the events that would
        /// later update it or handle calls are not all attached. Nothing in this class retries.
        /// </summary>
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

        /// <summary>
        /// Raised by the Lync client; the icon update is queued on the dispatcher.
        /// </summary>
        private void LyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            try
            {
                Logger.Log("Lync client state: " + e.NewState.ToString());
                // ShowClientState reads the state again instead of using e.NewState, so a queued
                // update shows the state at the moment it runs.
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
                Modality objAVModality = e.Conversation.Modalities[ModalityTypes.AudioVideo];
                // Every new conversation gets this handler, so the outgoing calls placed by
                // CreateConversation also pass through OnAVModalityState.
                objAVModality.ModalityStateChanged += AVModality_ModalityStateChanged;
                // An incoming call already rings when its conversation is added.
                if (objAVModality.State == ModalityState.Notified)
                {
                    // The call is already ringing here, so the handler's path is run directly with
                    // Disconnected as the old state. RunCommand looks at the old state only to
                    // tell OnHold to Connected apart.
                    OnAVModalityState(objAVModality, ModalityState.Disconnected, ModalityState.Notified);
                }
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
                // The sender is the audio modality that ConversationManager_ConversationAdded
                // subscribed to.
                OnAVModalityState((Modality)sender, e.OldState, e.NewState);
            }
            catch (Exception ex)
            {
                Logger.Log("MainWindow: " + ex.ToString());
            }
        }

        /// <summary>
        /// Each state of an audio call runs the matching command; a ringing incoming call is
        /// handled and goes into the call history.
        /// </summary>
        private void OnAVModalityState(Modality objAVModality, ModalityState objOldState, ModalityState objNewState)
        {
            Conversation objConversation = objAVModality.Conversation;
            Logger.Log("Audio call: " + objOldState.ToString() + " -> " + objNewState.ToString());

            if (objNewState == ModalityState.Notified)
            {
                // Added before RunCommand, so the CallingIn command already sees the call as
                // incoming and gets the inviter's URI.
                lock (lstIncomingCalls) lstIncomingCalls.Add(objConversation);
            }
            RunCommand(objConversation, objOldState, objNewState);
            if (objNewState == ModalityState.Notified)
            {
                // Runs after the commands, so CallingIn commands run before the call may be
                // rejected or forwarded.
                HandleIncomingCall(objConversation, objAVModality);
            }
            if (objNewState == ModalityState.Disconnected)
            {
                // Removed only after RunCommand, so the Disconnected command of an incoming call
                // still resolves the inviter.
                lock (lstIncomingCalls) lstIncomingCalls.Remove(objConversation);
            }
            // Every state change refreshes the icon, for example to Active once a call is
            // Connected.
            Dispatcher.BeginInvoke(new Action(ShowClientState));
        }

        /// <summary>
        /// True for a call that rang here, until it is disconnected.
        /// </summary>
        private bool IsIncoming(Conversation objConversation)
        {
            lock (lstIncomingCalls) return lstIncomingCalls.Contains(objConversation);
        }

        /// <summary>
        /// The inviting participant's URI for an incoming call, else the first other participant's.
        /// </summary>
        private string OtherPartyUri(Conversation objConversation)
        {
            object objInviter;
            // An outgoing call, or an inviter that is not a Contact, falls back to the first
            // participant who is not self. With no such participant the result is an empty string.
            if (IsIncoming(objConversation) && objConversation.Properties.TryGetValue(ConversationProperty.Inviter, out objInviter) && objInviter is Contact)
            {
                return ((Contact)objInviter).Uri;
            }
            Participant objParticipant = objConversation.Participants.FirstOrDefault(o => !o.IsSelf);
            return objParticipant == null ? string.Empty : objParticipant.Contact.Uri;
        }

        /// <summary>
        /// While EnableRunCmd is set, runs the command rules for the call event that the new state
        /// stands for.
        /// </summary>
        private void RunCommand(Conversation objConversation, ModalityState objOldState, ModalityState objNewState)
        {
            try
            {
                // Read at each event, so the tray menu toggle applies from the next state change
                // on.
                if (!config.EnableRunCmd.Value) return;

                bool bolIncoming = IsIncoming(objConversation);
                RunCmdItem.RunCmdEvent objEvent;
                switch (objNewState)
                {
                    case ModalityState.Notified: objEvent = RunCmdItem.RunCmdEvent.CallingIn; break;
                    case ModalityState.Connecting:
                        // An incoming call that passes through Connecting runs no command; only
                        // outgoing calls give CallingOut.
                        if (bolIncoming) return;
                        objEvent = RunCmdItem.RunCmdEvent.CallingOut;
                        break;
                    case ModalityState.Joining: objEvent = RunCmdItem.RunCmdEvent.Joining; break;
                    case ModalityState.Connected:
                        // Connected after OnHold is Resume in either direction; otherwise the
                        // direction chooses ConnectedIn or ConnectedOut.
                        if (objOldState == ModalityState.OnHold) objEvent = RunCmdItem.RunCmdEvent.Resume;
                        else objEvent = bolIncoming ? RunCmdItem.RunCmdEvent.ConnectedIn : RunCmdItem.RunCmdEvent.ConnectedOut;
                        break;
                    case ModalityState.Disconnected: objEvent = RunCmdItem.RunCmdEvent.Disconnected; break;
                    case ModalityState.OnHold: objEvent = RunCmdItem.RunCmdEvent.OnHold; break;
                    case ModalityState.Transferring: objEvent = RunCmdItem.RunCmdEvent.Transferring; break;
                    case ModalityState.Forwarding: objEvent = RunCmdItem.RunCmdEvent.Forwarding; break;
                    // Any other state runs no command.
                    default: return;
                }

                // A new RunCmd is built from the current rule list on each event.
                new RunCmd(config.RunCmdItems.Value).Execute(OtherPartyUri(objConversation), objEvent);
            }
            catch (Exception ex)
            {
                Logger.Log("RunCommand: " + ex.ToString());
            }
        }

        /// <summary>
        /// Presence rules first, then busy handling while the user is on another call, decide the
        /// reaction; the call goes into the history with the behaviour applied.
        /// </summary>
        private void HandleIncomingCall(Conversation objConversation, Modality objAVModality)
        {
            try
            {
                string strCallerID = OtherPartyUri(objConversation);
                object objValue;
                // A non-null RepresentedBy or TransferredBy sets these flags. They choose the
                // disconnect reason in React and are stored in the history.
                bool bolDelegated = objConversation.Properties.TryGetValue(ConversationProperty.RepresentedBy, out objValue) && objValue != null;
                bool bolForwarded = objConversation.Properties.TryGetValue(ConversationProperty.TransferredBy, out objValue) && objValue != null;
                string strReferredBy = string.Empty;
                // The caller's participant is found by the URI from OtherPartyUri. If there is
                // none, or it has no ReferredByUri, the referrer stays empty.
                Participant objCaller = objConversation.Participants.FirstOrDefault(o => o.Contact.Uri == strCallerID);
                if (objCaller != null && objCaller.Properties.TryGetValue(ParticipantProperty.ReferredByUri, out objValue) && objValue != null)
                {
                    strReferredBy = objValue.ToString();
                }
                Logger.Log("Incoming call: " + strCallerID + " delegated: " + bolDelegated + " forwarded: " + bolForwarded + " referred by: " + strReferredBy);

                BusyBehaviorType objReaction = BusyBehaviorType.None;
                string strTarget = string.Empty;
                bool bolDecided = false;
                if (config.EnablePOR.Value)
                {
                    // A matching presence rule decides even when its reaction is None, and busy
                    // handling is then skipped.
                    POR.PORItem objRule = new POR(config.PORItems.Value).Match(strCallerID, OwnAvailability());
                    if (objRule != null)
                    {
                        bolDecided = true;
                        objReaction = objRule.ReactionType;
                        strTarget = objRule.Value;
                    }
                }
                // Busy handling applies only when no rule matched and another conversation's call
                // is connected or on hold.
                if (!bolDecided && config.EnableBusyCalls.Value && IsOnCall(objConversation))
                {
                    objReaction = config.BusyBehavior.Value;
                    strTarget = config.BusyContactURI.Value;
                }

                // React returns what it actually did. For example, Forward without a target comes
                // back as None, so the history records None.
                objReaction = React(objAVModality, objReaction, strTarget, strCallerID, bolDelegated, bolForwarded);

                CallHistoryItem objHistoryItem = new CallHistoryItem(strCallerID, objReaction, null, bolDelegated, bolForwarded, strReferredBy);
                // The history list is changed only on the UI thread.
                Dispatcher.BeginInvoke(new Action(() => objCallHistory.Items.Add(objHistoryItem)));

                if (config.EnableContactLookup.Value)
                {
                    // The lookup runs on a task rather than in the event handler. It later fills
                    // the same history item's address.
                    Task.Factory.StartNew(() => LookupCaller(strCallerID, objHistoryItem));
                }
            }
            catch (Exception ex)
            {
                Logger.Log("HandleIncomingCall: " + ex.ToString());
            }
        }

        /// <summary>
        /// The user's own availability, from the Self contact.
        /// </summary>
        private POR.PORItem.PORAvailability OwnAvailability()
        {
            // The number is cast straight to PORAvailability, so that enum's values must equal the
            // client's availability numbers.
            return (POR.PORItem.PORAvailability)Convert.ToInt32(objLyncClient.Self.Contact.GetContactInformation(ContactInformationType.Availability));
        }

        /// <summary>
        /// True while another conversation's audio call is connected or on hold.
        /// </summary>
        private bool IsOnCall(Conversation objConversation)
        {
            // The ringing conversation itself is excluded, so only a different call makes the user
            // count as busy.
            return objLyncClient.ConversationManager.Conversations.Any(c => c != objConversation
                && (c.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connected || c.Modalities[ModalityTypes.AudioVideo].State == ModalityState.OnHold));
        }

        /// <summary>
        /// Applies a reaction to a ringing call and returns the behaviour applied: Busy rejects
        /// with the configured reason (and answers by instant message for ReplyOther), VoiceMail
        /// declines so the call goes to voice mail, Forward forwards to the target.
        /// </summary>
        private BusyBehaviorType React(Modality objAVModality, BusyBehaviorType objReaction, string strTarget, string strCallerID, bool bolDelegated, bool bolForwarded)
        {
            switch (objReaction)
            {
                case BusyBehaviorType.Busy:
                    // Delegated takes precedence over forwarded. A call that is both uses
                    // BusyDisconnectReasonDelegated.
                    ModalityDisconnectReason objReason = bolDelegated ? config.BusyDisconnectReasonDelegated.Value
                        : bolForwarded ? config.BusyDisconnectReasonForwarded.Value : config.BusyDisconnectReason.Value;
                    if (objReason == ModalityDisconnectReason.ReplyOther)
                    {
                        // The message is sent before the reject, in a separate new conversation
                        // with the caller.
                        SendInstantMessage(strCallerID, config.BusyIMAnswer.Value);
                    }
                    objAVModality.Reject(objReason);
                    break;
                case BusyBehaviorType.VoiceMail:
                    objAVModality.Reject(ModalityDisconnectReason.Decline);
                    break;
                case BusyBehaviorType.Forward:
                    // With no target nothing is done to the call, and None is returned so the
                    // history shows the call as not handled.
                    if (string.IsNullOrEmpty(strTarget))
                    {
                        Logger.Log("Incoming call: no forward target, the call is left alone.");
                        return BusyBehaviorType.None;
                    }
                    // The target contact is resolved by URI. The forward completes asynchronously,
                    // and EndForward runs in the callback.
                    objAVModality.BeginForward(objLyncClient.ContactManager.GetContactByUri(strTarget), ar => objAVModality.EndForward(ar), null);
                    break;
            }
            Logger.Log("Incoming call: " + objReaction.ToString() + " " + strTarget);
            return objReaction;
        }

        /// <summary>
        /// Looks a caller's number up (the user's Lync contacts first when SearchKnownContact is
        /// set, then the lookup rules) and shows who is calling. A sip: caller is not looked up in
        /// directories.
        /// </summary>
        private void LookupCaller(string strCallerID, CallHistoryItem objHistoryItem)
        {
            try
            {
                Address objAddress = new Address();
                // A sip: caller skips both searches, so only the clipboard copy in ShowCaller can
                // happen for it.
                if (!strCallerID.StartsWith("sip:", StringComparison.OrdinalIgnoreCase))
                {
                    // Only a leading tel: is removed, case ignored. For example,
                    // "TEL:+41441234567" becomes "+41441234567".
                    string strNumber = Regex.Replace(strCallerID, "^tel:", string.Empty, RegexOptions.IgnoreCase);
                    if (config.ContactLookupSearchKnownContact.Value)
                    {
                        objAddress = SearchKnownContact(strNumber);
                    }
                    // The directory rules are asked only when the user's contacts found nothing or
                    // were not searched.
                    if (!objAddress.IsFound)
                    {
                        objAddress = ContactLookup.Search(config, strNumber);
                    }
                }
                if (objAddress.IsFound)
                {
                    // Set from the task's thread, and only when found, so an unfound lookup leaves
                    // the item's address as it was.
                    objHistoryItem.CallerAddress = objAddress;
                }
                // The clipboard needs the UI thread and the balloon belongs to the tray icon, so
                // both are queued on the dispatcher.
                Dispatcher.BeginInvoke(new Action(() => ShowCaller(strCallerID, objAddress)));
            }
            catch (Exception ex)
            {
                Logger.Log("LookupCaller: " + ex.ToString());
            }
        }

        /// <summary>
        /// The first of the user's Lync contacts that the number finds, by its display name.
        /// </summary>
        private Address SearchKnownContact(string strNumber)
        {
            Address objAddress = new Address();
            try
            {
                ContactManager objContactManager = objLyncClient.ContactManager;
                // Calling EndSearch right after BeginSearch blocks this task's thread until the
                // search completes.
                SearchResults objResults = objContactManager.EndSearch(objContactManager.BeginSearch(strNumber, null, null));
                if (objResults.Contacts.Count > 0)
                {
                    // Only the first contact found is used, by its display name. Errors leave the
                    // address not found.
                    objAddress.Name = Convert.ToString(objResults.Contacts[0].GetContactInformation(ContactInformationType.DisplayName));
                    objAddress.IsFound = true;
                    objAddress.DataSource = "Lync";
                }
            }
            catch (Exception ex)
            {
                Logger.Log("SearchKnownContact: " + ex.ToString());
            }
            return objAddress;
        }

        /// <summary>
        /// Shows a found address in a tray balloon, and copies the caller ID's digits to the
        /// clipboard when ContactLookupCopyToClipboard is set.
        /// </summary>
        private void ShowCaller(string strCallerID, Address objAddress)
        {
            try
            {
                if (config.ContactLookupCopyToClipboard.Value)
                {
                    // Runs even for a caller that was not found. \D also drops the plus and the
                    // scheme letters, so "tel:+41 44" becomes "4144".
                    Clipboard.SetText(Regex.Replace(strCallerID, @"\D", string.Empty));
                }
                if (!objAddress.IsFound) return;

                string strText = HotkeyDialForm.AddressText(objAddress);
                if (config.CustomBalloon.Value)
                {
                    CustomBalloon objBalloon = new CustomBalloon();
                    objBalloon.BalloonTitle = strCallerID;
                    objBalloon.BalloonText = strText;
                    objBalloon.BalloonIcon = Properties.Resources.Connected;
                    tbIcon.ShowCustomBalloon(objBalloon, PopupAnimation.Slide, config.CustomBalloonDisplayTime.Value);
                    // The configured offsets are added after the popup is shown, shifting it from
                    // where the library placed it.
                    tbIcon.CustomBalloon.HorizontalOffset += config.CustomBalloonOffsetX.Value;
                    tbIcon.CustomBalloon.VerticalOffset += config.CustomBalloonOffsetY.Value;
                }
                else
                {
                    tbIcon.ShowBalloonTip(strCallerID, strText, BalloonIcon.Info);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("ShowCaller: " + ex.ToString());
            }
        }

        private void SendInstantMessage(string strUri, string strMessage)
        {
            try
            {
                // Each message opens its own conversation with the one participant.
                Conversation objConversation = objLyncClient.ConversationManager.AddConversation();
                objConversation.AddParticipant(objLyncClient.ContactManager.GetContactByUri(strUri));
                InstantMessageModality objIMModality = (InstantMessageModality)objConversation.Modalities[ModalityTypes.InstantMessage];
                // BeginSendMessage returns at once, and EndSendMessage runs in the callback.
                objIMModality.BeginSendMessage(strMessage, ar => objIMModality.EndSendMessage(ar), null);
            }
            catch (Exception ex)
            {
                Logger.Log("SendInstantMessage: " + ex.ToString());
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
                // Every space is removed before the scheme check. For example, " +41 44 123 "
                // becomes "tel:+4144123".
                string strUri = number.Trim().Replace(" ", "");
                if (!strUri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) && !strUri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
                {
                    strUri = "tel:" + strUri;
                }
                Logger.Log("CreateConversation: " + strUri);

                Conversation objConversation = objLyncClient.ConversationManager.AddConversation();
                // The contact is resolved from the URI and added before the audio modality
                // connects.
                objConversation.AddParticipant(objLyncClient.ContactManager.GetContactByUri(strUri));
                Modality objAVModality = objConversation.Modalities[ModalityTypes.AudioVideo];
                // BeginConnect returns at once. The call's progress arrives as state changes
                // through the handler set in ConversationManager_ConversationAdded.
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
            // Compared by reference with the named items. Any other sender, miBusyCallsNone
            // included, gives None.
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
                // Each item maps to a different value, so only the item matching the current
                // behaviour is checked.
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
                // Call back casts Owner to MainWindow to dial; OK sets DialogResult, so it opens as a dialog.
                CallHistoryForm win = new CallHistoryForm(objCallHistory.Items);
                win.Owner = this;
                win.ShowDialog();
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
                // One handler serves every busy item; the sender chooses the behaviour.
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
                // The dialog starts from the current target, and only a true dialog result stores
                // the new one.
                win.contactEndpoint = config.BusyContactURI.Value;
                if (win.ShowDialog() == true)
                {
                    config.BusyContactURI.Value = win.contactEndpoint;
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
                    // Logging, culture and hotkey are applied again only when the dialog returns
                    // true.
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
