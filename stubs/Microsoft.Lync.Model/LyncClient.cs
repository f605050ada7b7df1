// Stand-in for the Lync client SDK (Microsoft.Lync.Model.dll), which no registry serves.
// The Lync client is the host program; this assembly keeps only the members RalbeTo calls,
// under the SDK's names and signatures, so the real Microsoft.Lync.Model.dll can take its
// place on a machine with Lync. The client it hands out is not signed in and has no
// conversations until RalbeTo starts one.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    /// <summary>
    /// Sign-in state of the client.
    /// </summary>
    public enum ClientState
    {
        Invalid = -1,
        Uninitialized = 0,
        SignedOut = 1,
        SigningIn = 2,
        SignedIn = 3,
        SigningOut = 4,
        ShuttingDown = 5
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        internal ClientStateChangedEventArgs(ClientState oldState, ClientState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ClientState OldState { get; private set; }

        public ClientState NewState { get; private set; }
    }

    /// <summary>
    /// Kinds of contact information.
    /// </summary>
    public enum ContactInformationType
    {
        Availability = 0,
        DisplayName = 10
    }

    public class LyncClient
    {
        private static LyncClient objClient;

        private LyncClient()
        {
            State = ClientState.SignedOut;
            ConversationManager = new ConversationManager();
            ContactManager = new ContactManager();
            Self = new Self();
        }

        /// <summary>
        /// The one client of this process.
        /// </summary>
        public static LyncClient GetClient()
        {
            if (objClient == null)
            {
                objClient = new LyncClient();
            }
            return objClient;
        }

        /// <summary>
        /// The stand-in never signs in, so its state never changes and this is never raised.
        /// </summary>
#pragma warning disable 0067
        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
#pragma warning restore 0067

        public ClientState State { get; private set; }

        public ConversationManager ConversationManager { get; private set; }

        public ContactManager ContactManager { get; private set; }

        public Self Self { get; private set; }
    }

    /// <summary>
    /// The signed-in user; the stand-in's user is offline.
    /// </summary>
    public class Self
    {
        internal Self()
        {
            Contact = new Contact("sip:user@localhost");
            Contact.Information[ContactInformationType.Availability] = 18500;
        }

        public Contact Contact { get; private set; }
    }

    public class Contact
    {
        internal Contact(string uri)
        {
            Uri = uri;
        }

        internal readonly Dictionary<ContactInformationType, object> Information = new Dictionary<ContactInformationType, object>();

        public string Uri { get; private set; }

        /// <summary>
        /// The contact's information of that kind, null when it is not known.
        /// </summary>
        public object GetContactInformation(ContactInformationType contactInformationType)
        {
            object objValue;
            return Information.TryGetValue(contactInformationType, out objValue) ? objValue : null;
        }
    }

    public class ContactManager
    {
        internal ContactManager() { }

        /// <summary>
        /// A contact for a sip: or tel: URI.
        /// </summary>
        public Contact GetContactByUri(string contactUri)
        {
            if (string.IsNullOrEmpty(contactUri))
            {
                throw new ArgumentException("contactUri");
            }
            return new Contact(contactUri);
        }

        /// <summary>
        /// Searches the user's contacts; a client that is not signed in has none.
        /// </summary>
        public IAsyncResult BeginSearch(string searchString, AsyncCallback contactsAndGroupsCallback, object state)
        {
            return CompletedAsyncResult.Complete(contactsAndGroupsCallback, state);
        }

        public SearchResults EndSearch(IAsyncResult asyncResult)
        {
            return new SearchResults(new List<Contact>());
        }
    }

    public class SearchResults
    {
        internal SearchResults(IList<Contact> contacts)
        {
            Contacts = contacts;
        }

        public IList<Contact> Contacts { get; private set; }
    }

    /// <summary>
    /// An operation that completed when it was started.
    /// </summary>
    internal class CompletedAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent objWaitHandle = new ManualResetEvent(true);

        internal CompletedAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle { get { return objWaitHandle; } }

        public bool CompletedSynchronously { get { return true; } }

        public bool IsCompleted { get { return true; } }

        internal static IAsyncResult Complete(AsyncCallback callback, object state)
        {
            IAsyncResult objResult = new CompletedAsyncResult(state);
            if (callback != null)
            {
                callback(objResult);
            }
            return objResult;
        }
    }
}
