using PrinoVex.Web.Common;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.IMAP
{
    /// <summary>
    /// The base provider from which all IMAP providers derive
    /// </summary>
    public abstract class IMAPBaseProvider<T> : BaseProvider<T> where T : ProviderItem
    {
        /// <summary>
        /// The IMAP Client object
        /// </summary>
        public Chilkat.Imap ImapClient;

        /// <summary>
        /// The initialize method that initializes the authenticator and gets the credential object from the authenticator
        /// </summary>
        /// <returns>Returns the provider object</returns>
        public override IProvider<T> Initialize()
        {
            base.Initialize();
            // The authenticator's credential must be a Chilkat.Imap instance; any other credential
            // type makes this cast throw InvalidCastException.
            ImapClient = (Chilkat.Imap)this.Authenticator.Credential;
            return this;
        }

        /// <summary>
        /// Sets the peek mode for IMAP client
        /// </summary>
        public void SetPeekModeForIMAPClient()
        {
            // Peek mode keeps message fetches from setting the seen flag on the server. The check
            // only skips a redundant assignment.
            if (!ImapClient.PeekMode)
            {
                ImapClient.PeekMode = true;
            }
        }
    }
}
