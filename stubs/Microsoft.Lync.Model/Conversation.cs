// Stand-in for the conversation part of the Lync client SDK; see LyncClient.cs.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    /// <summary>
    /// Reason given when a modality is rejected or disconnected. The numbers are the SDK's.
    /// </summary>
    public enum ModalityDisconnectReason
    {
        None = 0,
        Timeout = 1,
        Busy = 2,
        Decline = 4,
        DeclineEverywhere = 5,
        ReplyOther = 6
    }

    public enum ModalityTypes
    {
        InstantMessage = 1,
        AudioVideo = 2
    }

    /// <summary>
    /// Conversation properties RalbeTo reads: who invited, and whether the call was retargeted
    /// from a boss (delegated) or transferred to the user.
    /// </summary>
    public enum ConversationProperty
    {
        Inviter,
        TransferredBy,
        RepresentedBy
    }

    public enum ParticipantProperty
    {
        ReferredByUri
    }

    public enum ModalityState
    {
        Invalid = -1,
        Disconnected = 0,
        Connecting = 1,
        Notified = 2,
        Joining = 3,
        Connected = 4,
        Suspended = 5,
        OnHold = 6,
        Disconnecting = 7,
        Forwarding = 8,
        Transferring = 9
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ModalityState OldState { get; private set; }

        public ModalityState NewState { get; private set; }
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
    }

    public class ConversationManager
    {
        private readonly List<Conversation> lstConversations = new List<Conversation>();

        internal ConversationManager() { }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        public IList<Conversation> Conversations { get { return lstConversations.AsReadOnly(); } }

        /// <summary>
        /// Starts a new conversation with no participant but the user.
        /// </summary>
        public Conversation AddConversation()
        {
            Conversation objConversation = new Conversation();
            lstConversations.Add(objConversation);
            EventHandler<ConversationManagerEventArgs> handler = ConversationAdded;
            if (handler != null)
            {
                handler(this, new ConversationManagerEventArgs(objConversation));
            }
            return objConversation;
        }
    }

    public class Conversation
    {
        private readonly List<Participant> lstParticipants = new List<Participant>();

        internal Conversation()
        {
            Modalities = new Dictionary<ModalityTypes, Modality>
            {
                { ModalityTypes.InstantMessage, new InstantMessageModality(this) },
                { ModalityTypes.AudioVideo, new AVModality(this) }
            };
            Properties = new Dictionary<ConversationProperty, object>();
        }

        public IDictionary<ConversationProperty, object> Properties { get; private set; }

        public IList<Participant> Participants { get { return lstParticipants.AsReadOnly(); } }

        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }

        public Participant AddParticipant(Contact contact)
        {
            Participant objParticipant = new Participant(contact);
            lstParticipants.Add(objParticipant);
            return objParticipant;
        }
    }

    public class Participant
    {
        internal Participant(Contact contact)
        {
            Contact = contact;
            Properties = new Dictionary<ParticipantProperty, object>();
        }

        public Contact Contact { get; private set; }

        /// <summary>
        /// Never set in this stub, so it is always false; in the SDK it is true for the participant
        /// that stands for the signed-in user.
        /// </summary>
        public bool IsSelf { get; private set; }

        public IDictionary<ParticipantProperty, object> Properties { get; private set; }
    }

    public class Modality
    {
        internal Modality(Conversation conversation)
        {
            Conversation = conversation;
            State = ModalityState.Disconnected;
        }

        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        public Conversation Conversation { get; private set; }

        public ModalityState State { get; private set; }

        /// <summary>
        /// Connects the modality to the conversation's participants; with no participant to
        /// reach it fails.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback modalityCallback, object state)
        {
            if (Conversation.Participants.Count == 0)
            {
                throw new InvalidOperationException("The conversation has no participant to connect to.");
            }
            // In this stub the connect finishes at once: the callback runs before BeginConnect
            // returns and the state stays Connecting. Nothing here moves it on to Connected, as
            // the SDK does once the other side answers.
            SetState(ModalityState.Connecting);
            return CompletedAsyncResult.Complete(modalityCallback, state);
        }

        /// <summary>
        /// Empty in this stub; in the SDK an End call rethrows any error the operation hit.
        /// </summary>
        public void EndConnect(IAsyncResult asyncResult) { }

        /// <summary>
        /// Declines a ringing invitation; the modality is disconnected.
        /// </summary>
        public void Reject(ModalityDisconnectReason reason)
        {
            if (State != ModalityState.Notified)
            {
                throw new InvalidOperationException("Only a ringing modality can be rejected.");
            }
            SetState(ModalityState.Disconnected);
        }

        /// <summary>
        /// Forwards a ringing invitation to the contact.
        /// </summary>
        public IAsyncResult BeginForward(Contact contact, AsyncCallback modalityCallback, object state)
        {
            if (State != ModalityState.Notified)
            {
                throw new InvalidOperationException("Only a ringing modality can be forwarded.");
            }
            SetState(ModalityState.Forwarding);
            SetState(ModalityState.Disconnected);
            return CompletedAsyncResult.Complete(modalityCallback, state);
        }

        public void EndForward(IAsyncResult asyncResult) { }

        internal void SetState(ModalityState newState)
        {
            ModalityState objOldState = State;
            State = newState;
            EventHandler<ModalityStateChangedEventArgs> handler = ModalityStateChanged;
            if (handler != null)
            {
                handler(this, new ModalityStateChangedEventArgs(objOldState, newState));
            }
        }
    }

    public class AVModality : Modality
    {
        internal AVModality(Conversation conversation) : base(conversation) { }
    }

    public class InstantMessageModality : Modality
    {
        internal InstantMessageModality(Conversation conversation) : base(conversation) { }

        /// <summary>
        /// Sends a message to the conversation's participants; with no participant it fails.
        /// </summary>
        public IAsyncResult BeginSendMessage(string message, AsyncCallback modalityCallback, object state)
        {
            if (Conversation.Participants.Count == 0)
            {
                throw new InvalidOperationException("The conversation has no participant to send to.");
            }
            if (State != ModalityState.Connected)
            {
                SetState(ModalityState.Connected);
            }
            return CompletedAsyncResult.Complete(modalityCallback, state);
        }

        public void EndSendMessage(IAsyncResult asyncResult) { }
    }
}
