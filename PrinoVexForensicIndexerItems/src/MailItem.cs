/*
 * Holds the extracted properties of one mail message as a flat data object whose public properties
 * a search index built with the NEST client can map and store. Every member is a private field
 * paired with a public property: the getter returns the field and the setter overwrites it, with
 * no validation, conversion or link between fields, so values come back exactly as a caller
 * assigned them. NEST attributes on the properties decide how each one is mapped. Ignore keeps a
 * property out of the document, Index = false keeps it in the stored source but not searchable,
 * and one boolean is stored under another name. The parameterless constructor sets nothing, so
 * every field keeps its type's default until a caller fills it.
 */
using TORTEZA.FileSystemItems;
using TORTEZA.SysMessagingItems;
using Nest;
using PrinoVex.Forensic.IndexerItems;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.IndexerItems
{
  
    /// <summary>
    /// Derives from ContainerItemsBase, whose members are not shown here; this class adds only
    /// state. No member reads or writes any field other than its own, so properties can be assigned
    /// in any order and any subset can be left unset. Unset strings, lists and the dictionary stay
    /// null, ints stay 0, bools stay false, and non-nullable dates stay DateTime.MinValue.
    /// </summary>
    public class MailItem : ContainerItemsBase
    {
        /// <summary>
        /// Backing store for Attachment_ID. That property carries Ignore = true, so nothing held
        /// here reaches an indexed document, though it can still be read in memory.
        /// </summary>
        private AttachmentID _attachmentId;
     
        /// <summary>
        /// Backing store shared by m_objMailID and m_objMail_ID: both names read and write this one
        /// field, so a value set through either name is seen through the other.
        /// </summary>
        private MailID _mailId;
    
        /// <summary>
        /// Backs m_entityLocation and is separate from _entityLocation further down. The two
        /// location fields are never copied into each other, so setting one leaves the other
        /// unchanged.
        /// </summary>
        private string _mEntityLocation; 

        /// <summary>
        /// Backs m_strFolderPath. FolderPathHash has its own field and is not computed from this
        /// path; the hash changes only when its own setter is called, so the two can disagree.
        /// </summary>
        private string _folderPath; 

        /// <summary>
        /// _emlFilePath, _filePath and _attachmentPath are three independent path slots. Assigning
        /// one does not touch the others, and each may be null while the rest are set.
        /// </summary>
        private string _emlFilePath; 

        /// <summary>
        /// The received-on-behalf-of, received-by and reply fields below are plain strings with no
        /// format check. An empty string and null are both accepted and kept apart, so a consumer
        /// must test for both.
        /// </summary>
        private string _receivedOnBehalfOfEntryId; 

        private string _receivedOnBehalfOfName; 

        private string _reminderSoundFile; 

        private string _receivedByName; 

        private string _replyRecipientNames; 

        private string _receivedByEntryId; 

        /// <summary>
        /// Backs Parent, an untyped string. Nothing here resolves it to another item or checks that
        /// it names one.
        /// </summary>
        private string _parent; 

        private string _outlookVersion; 

        private string _replyTo; 

        private string _mileage; 

        private string _messageClass; 

        private string _attachmentNames; 

        private string _listUnsubscribe; 

        /// <summary>
        /// Backs InternetMessageID. Because the value is stored verbatim, two items compare equal
        /// on this field only if their strings match exactly, including case and any surrounding
        /// characters.
        /// </summary>
        private string _internetMessageId; 

        /// <summary>
        /// The header text held here and the dictionary in _internetHeaderProps are filled
        /// separately. Nothing in this class parses one into the other, so they agree only if the
        /// caller keeps them so.
        /// </summary>
        private string _transportMessageHeader; 

        private string _primarySentAcct; 

        private string _nextSendAcct; 

        private string _xMailer; 

        private string _remoteEid; 

        private string _inetAcctName; 

        private string _inetAcctId; 

        private string _votingResponse; 

        private string _votingOptions; 

        private string _submitted; 

        private string _sentOnBehalfOfName; 

        private string _sentOnBehalfOfEntryId; 

        private string _sentOnBehalfOfEmailType; 

        private string _sentOnBehalfOfEmailAddress; 

        private string _senderName; 

        private string _senderEntryId; 

        private string _senderEmailType; 

        private string _embededFileName; 

        private string _attachmentPath; 

        /// <summary>
        /// Backs the string TagList, which is excluded from the index. The list of tag entries is
        /// kept in _tagListEntries, a different field, so setting one form does not update the
        /// other.
        /// </summary>
        private string _tagList; 

        private string _entityLocation; 

        /// <summary>
        /// _sha1Text, _md5Text and _readerMd5 are three separate strings. None is computed here,
        /// and no length or hex check is applied, so a truncated or empty hash is stored as given.
        /// </summary>
        private string _sha1Text; 

        private string _md5Text; 

        private string _recipient; 

        private string _mailFrom; 

        /// <summary>
        /// Backs HashId, kept apart from the hash text fields above; it is not derived from them.
        /// </summary>
        private string _hashId; 

        private string _folderPathHash; 

        private string _filePath; 

        private string _readerMd5; 

        private string _compMailId; 

        private string _readerId; 

        private string _mailboxId; 

        private string _folderId; 

        private string _itemType; 

        private string _all; 

        private string _flagRequest; 

        private string _billingInformation; 

        private string _swappedToDoData; 

        private string _conversationTopic; 

        private string _conversationIndex; 

        private string _contacts; 

        private string _companies; 

        private string _categories; 

        private string _bodyPrefix; 

        private string _entryId; 
     
        /// <summary>
        /// The int fields below take any value, negatives included, with no range check. An unset
        /// one reads back as 0, which the stored document cannot tell apart from a real 0.
        /// </summary>
        private int _bodyFormat; 

       
        private int _outlookInternalVersion; 
     
        /// <summary>
        /// Backs Size as a 32-bit int, so the largest value it holds is 2,147,483,647. A caller
        /// holding a larger count as a long must narrow it before assigning, and an unchecked cast
        /// of 3,000,000,000 becomes -1,294,967,296.
        /// </summary>
        private int _size; 

     
        private int _sensitivity; 
   
        private int _reserved5; 

      
        private int _reserved4; 
     
        private int _flagStatus; 

    
        private int _importance; 
     
        private int _internetCodepage; 

       
        private int _flagIcon; 
    
        private int _flags; 

       
        /// <summary>
        /// The bool fields below default to false, so a flag never set and a flag read as false
        /// look the same once stored.
        /// </summary>
        private bool _unRead; 
    
        private bool _recipientReassignmentProhibited; 

      
        private bool _reminderPlaySound; 
     
        private bool _reminderSet; 
   
        private bool _reminderOverrideDefault; 

        
        private bool _originatorDeliveryReportRequested; 
       
        private bool _noAging; 
      
        private bool _modified; 

      
        private bool _readReceiptRequested; 

       
        private bool _sent; 
       
        private bool _alternateRecipientAllowed; 

   
        private bool _autoForwarded; 

       
        private bool _hidePaperClip; 

       
        private bool _downloadPictures; 
    
        private bool _deleteAfterSubmit; 

        
        /// <summary>
        /// Non-nullable dates: an item that never had this value set reads DateTime.MinValue
        /// (0001-01-01 00:00:00) here rather than null, and that value is what a serializer sees.
        /// </summary>
        private DateTime _replyTime; 
     
        /// <summary>
        /// _receivedDateTime and _received are two independent dates. Setting one does not set the
        /// other, so either may still be DateTime.MinValue while the other holds a real time.
        /// </summary>
        private DateTime _receivedDateTime; 
       
        private DateTime _reminderTime; 

      
        private DateTime _sentOn; 
 
        private DateTime _lastModificationTime; 

        
        private DateTime _received; 

        
        private DateTime _flagCompleted; 
    
        /// <summary>
        /// The only nullable date in the class. Unlike the others it can hold null to mean unset,
        /// instead of DateTime.MinValue.
        /// </summary>
        private DateTime? _flagStartBy; 

       
        private DateTime _flagDueBy; 
        
        private DateTime _expiryTime; 

      
        private DateTime _deferredDeliveryTime; 

      
        private DateTime _creationTime;
        /// <summary>
        /// Null until a list is assigned through m_TagList; the constructor does not create one, so
        /// a caller must assign a list before calling Add on it.
        /// </summary>
        private List<string> _tagListEntries; 
       
        private List<string> _tagDescription; 
        
        /// <summary>
        /// Null until assigned through m_dictInternetHeaderProps. The values are ArrayList, so each
        /// entry can hold elements of any type, and readers must cast what they take out.
        /// </summary>
        private Dictionary<string, ArrayList> _internetHeaderProps; 
    
        /// <summary>
        /// Ignore = true keeps this property out of the NEST mapping and the serialized document,
        /// so attachment identity lives only on the in-memory object.
        /// </summary>
        [Nest.Text(Ignore = true)]
        public AttachmentID Attachment_ID
        {
            // NoInlining makes the JIT emit this accessor as a real call instead of folding it
            // into the caller, so each get and set keeps its own stack frame. The same attribute
            // is on every accessor in the class and on the constructor.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._attachmentId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._attachmentId = value;
            }
        }

        /// <summary>
        /// Second name for the same value: the getter and setter go through m_objMailID, which
        /// reads and writes _mailId. Both properties are public and carry no NEST attribute, so
        /// automapping finds two properties carrying the same value.
        /// </summary>
        public MailID m_objMail_ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.m_objMailID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.m_objMailID = value;
            }
        }

        /// <summary>
        /// Owns the _mailId field that m_objMail_ID also routes through. Assigning null here clears
        /// the value seen by both names.
        /// </summary>
        public MailID m_objMailID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._mailId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._mailId = value;
            }
        }

        /// <summary>
        /// Index = false stores the value in the document source but builds no inverted index for
        /// it, so it comes back with a hit but cannot be used in a query on this field.
        /// </summary>
        [Nest.Text(Index = false)]
        public string m_entityLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._mEntityLocation;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._mEntityLocation = value;
            }
        }

        /// <summary>
        /// Has no NEST attribute, so it is mapped by NEST's default inference and stays searchable,
        /// unlike FolderPathHash, which is marked not indexed.
        /// </summary>
        public string m_strFolderPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._folderPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._folderPath = value;
            }
        }

        public string m_strEMLFilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._emlFilePath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._emlFilePath = value;
            }
        }

        public string ReceivedOnBehalfOfEntryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._receivedOnBehalfOfEntryId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._receivedOnBehalfOfEntryId = value;
            }
        }

        public string ReceivedOnBehalfOfName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._receivedOnBehalfOfName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._receivedOnBehalfOfName = value;
            }
        }

        /// <summary>
        /// Like the other Index = false text properties, this value is kept for display but cannot
        /// be searched; removing the attribute makes it searchable only for documents indexed under
        /// the new mapping.
        /// </summary>
        [Nest.Text(Index = false)]
        public string ReminderSoundFile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._reminderSoundFile;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._reminderSoundFile = value;
            }
        }

        public string ReceivedByName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._receivedByName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._receivedByName = value;
            }
        }

        public string ReplyRecipientNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._replyRecipientNames;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._replyRecipientNames = value;
            }
        }

        public string ReceivedByEntryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._receivedByEntryId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._receivedByEntryId = value;
            }
        }

        /// <summary>
        /// Unattributed, so it is indexed with the default mapping for strings and can be queried.
        /// </summary>
        public string Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._parent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._parent = value;
            }
        }

        [Nest.Text(Index = false)]
        public string OutlookVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._outlookVersion;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._outlookVersion = value;
            }
        }

        public string ReplyTo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._replyTo;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._replyTo = value;
            }
        }

        [Nest.Text(Index = false)]
        public string Mileage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._mileage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._mileage = value;
            }
        }

        public string MessageClass
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._messageClass;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._messageClass = value;
            }
        }

        public string AttachmentNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._attachmentNames;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._attachmentNames = value;
            }
        }

        [Nest.Text(Index = false)]
        public string ListUnsubscribe
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._listUnsubscribe;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._listUnsubscribe = value;
            }
        }

        /// <summary>
        /// Unattributed and therefore searchable. The setter trusts the value as given, so any
        /// normalisation, such as trimming or lower-casing, has to happen before assignment if
        /// matches across items are to line up.
        /// </summary>
        public string InternetMessageID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._internetMessageId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._internetMessageId = value;
            }
        }

        /// <summary>
        /// Unattributed, so the whole header string is indexed and searchable under the default
        /// mapping, independently of m_dictInternetHeaderProps.
        /// </summary>
        public string TransportMessageHeader
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._transportMessageHeader;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._transportMessageHeader = value;
            }
        }

        [Nest.Text(Index = false)]
        public string PrimarySentAcct
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._primarySentAcct;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._primarySentAcct = value;
            }
        }

        [Nest.Text(Index = false)]
        public string NextSendAcct
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._nextSendAcct;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._nextSendAcct = value;
            }
        }

        [Nest.Text(Index = false)]
        public string XMailer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._xMailer;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._xMailer = value;
            }
        }

        [Nest.Text(Index = false)]
        public string RemoteEID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._remoteEid;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._remoteEid = value;
            }
        }

        [Nest.Text(Index = false)]
        public string InetAcctName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._inetAcctName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._inetAcctName = value;
            }
        }

        [Nest.Text(Index = false)]
        public string InetAcctID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._inetAcctId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._inetAcctId = value;
            }
        }

        [Nest.Text(Index = false)]
        public string VotingResponse
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._votingResponse;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._votingResponse = value;
            }
        }

        [Nest.Text(Index = false)]
        public string VotingOptions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._votingOptions;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._votingOptions = value;
            }
        }

        [Nest.Text(Index = false)]
        public string Submitted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._submitted;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._submitted = value;
            }
        }

        public string SentOnBehalfOfName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sentOnBehalfOfName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sentOnBehalfOfName = value;
            }
        }

        public string SentOnBehalfOfEntryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sentOnBehalfOfEntryId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sentOnBehalfOfEntryId = value;
            }
        }

        public string SentOnBehalfOfEmailType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sentOnBehalfOfEmailType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sentOnBehalfOfEmailType = value;
            }
        }

        public string SentOnBehalfOfEmailAddress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sentOnBehalfOfEmailAddress;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sentOnBehalfOfEmailAddress = value;
            }
        }

        public string SenderName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._senderName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._senderName = value;
            }
        }

        public string SenderEntryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._senderEntryId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._senderEntryId = value;
            }
        }

        public string SenderEmailType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._senderEmailType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._senderEmailType = value;
            }
        }

        [Nest.Text(Index = false)]
        public string EmbededFileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._embededFileName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._embededFileName = value;
            }
        }

        [Nest.Text(Index = false)]
        public string Attachment_Path
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._attachmentPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._attachmentPath = value;
            }
        }

        /// <summary>
        /// Excluded from the mapping by Ignore = true. The list form, m_TagList, has no attribute
        /// and is mapped, so tags reach the index only through that list.
        /// </summary>
        [Nest.Text(Ignore = true)]
        public string TagList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._tagList;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._tagList = value;
            }
        }

        /// <summary>
        /// Separate from m_entityLocation: this one has no attribute and is searchable, while
        /// m_entityLocation is stored but not indexed.
        /// </summary>
        public string EntityLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._entityLocation;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._entityLocation = value;
            }
        }

        /// <summary>
        /// With Index = false, an exact-match lookup on this hash cannot be run against the index;
        /// the value is only returned with documents found by other fields.
        /// </summary>
        [Nest.Text(Index = false)]
        public string SHA1Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sha1Text;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sha1Text = value;
            }
        }

        [Nest.Text(Index = false)]
        public string MD5Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._md5Text;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._md5Text = value;
            }
        }

        public string Recipient
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._recipient;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._recipient = value;
            }
        }

        public string MailFrom
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._mailFrom;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._mailFrom = value;
            }
        }

        /// <summary>
        /// Stored but not indexed, so it cannot serve as a query key even though it names a hash.
        /// </summary>
        [Nest.Text(Index = false)]
        public string HashId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._hashId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._hashId = value;
            }
        }

        /// <summary>
        /// Stored but not indexed. Because it has its own field, updating m_strFolderPath leaves
        /// this value as it was.
        /// </summary>
        [Nest.Text(Index = false)]
        public string FolderPathHash
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._folderPathHash;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._folderPathHash = value;
            }
        }

        [Nest.Text(Index = false)]
        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._filePath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._filePath = value;
            }
        }

        [Nest.Text(Index = false)]
        public string ReaderMD5
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._readerMd5;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._readerMd5 = value;
            }
        }

        /// <summary>
        /// Stored but not indexed. Not connected to m_objMailID; the two identifiers are set
        /// separately.
        /// </summary>
        [Nest.Text(Index = false)]
        public string compmailid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._compMailId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._compMailId = value;
            }
        }

        /// <summary>
        /// Unattributed and searchable, unlike the mailbox and folder identifiers next to it, which
        /// are marked not indexed.
        /// </summary>
        public string m_strReaderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._readerId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._readerId = value;
            }
        }

        [Nest.Text(Index = false)]
        public string strmailboxid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._mailboxId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._mailboxId = value;
            }
        }

        [Nest.Text(Index = false)]
        public string folderid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._folderId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._folderId = value;
            }
        }

        [Nest.Text(Index = false)]
        public string itemtype
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._itemType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._itemType = value;
            }
        }

        [Nest.Text(Index = false)]
        public string All
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._all;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._all = value;
            }
        }

        [Nest.Text(Index = false)]
        public string FlagRequest
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._flagRequest;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._flagRequest = value;
            }
        }

        [Nest.Text(Index = false)]
        public string BillingInformation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._billingInformation;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._billingInformation = value;
            }
        }

        [Nest.Text(Index = false)]
        public string SwappedToDOData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._swappedToDoData;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._swappedToDoData = value;
            }
        }

        [Nest.Text(Index = false)]
        public string ConversationTopic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._conversationTopic;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._conversationTopic = value;
            }
        }

        [Nest.Text(Index = false)]
        public string ConversationIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._conversationIndex;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._conversationIndex = value;
            }
        }

        [Nest.Text(Index = false)]
        public string Contacts
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._contacts;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._contacts = value;
            }
        }

        [Nest.Text(Index = false)]
        public string Companies
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._companies;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._companies = value;
            }
        }

        public string Categories
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._categories;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._categories = value;
            }
        }

        public string BodyPrefix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._bodyPrefix;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._bodyPrefix = value;
            }
        }

        /// <summary>
        /// Stored but not indexed, so documents can carry this identifier without it being
        /// searchable.
        /// </summary>
        [Nest.Text(Index = false)]
        public string EntryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._entryId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._entryId = value;
            }
        }

        /// <summary>
        /// Unattributed int, so NEST maps it as a number by default and it can be used in range and
        /// term queries.
        /// </summary>
        public int BodyFormat
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._bodyFormat;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._bodyFormat = value;
            }
        }

        /// <summary>
        /// Nest.Number with Index = false keeps the number in the source but out of the index, so
        /// range filters on it have nothing to match.
        /// </summary>
        [Nest.Number(Index = false)]
        public int OutlookInternalVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._outlookInternalVersion;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._outlookInternalVersion = value;
            }
        }

        /// <summary>
        /// Unattributed and indexed as a number, so range queries can be run on it; values above
        /// int.MaxValue cannot be held, as noted on _size.
        /// </summary>
        public int Size
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._size;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._size = value;
            }
        }

        /// <summary>
        /// Plain int with no check against any set of allowed codes; whatever the caller assigns is
        /// stored and indexed.
        /// </summary>
        public int Sensitivity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sensitivity;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sensitivity = value;
            }
        }

        [Nest.Number(Index = false)]
        public int _Reserved5
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._reserved5;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._reserved5 = value;
            }
        }

        [Nest.Number(Index = false)]
        public int _Reserved4
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._reserved4;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._reserved4 = value;
            }
        }

        /// <summary>
        /// Indexed int with no link to FlagIcon, FlagRequest or the flag dates; each is set on its
        /// own.
        /// </summary>
        public int FlagStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._flagStatus;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._flagStatus = value;
            }
        }

        /// <summary>
        /// Plain indexed int with no range check, so any integer the caller assigns is stored and
        /// searchable.
        /// </summary>
        public int Importance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._importance;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._importance = value;
            }
        }

        /// <summary>
        /// Stored as a raw number and not indexed. Nothing here uses it to decode any text field.
        /// </summary>
        [Nest.Number(Index = false)]
        public int InternetCodepage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._internetCodepage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._internetCodepage = value;
            }
        }

        [Nest.Number(Index = false)]
        public int FlagIcon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._flagIcon;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._flagIcon = value;
            }
        }

        /// <summary>
        /// Stored but not indexed, so individual bits in this value cannot be filtered through the
        /// index.
        /// </summary>
        [Nest.Number(Index = false)]
        public int Flags
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._flags;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._flags = value;
            }
        }

        /// <summary>
        /// Name = "IsUnread" makes the mapping and serialized field use IsUnread instead of the
        /// inferred name. Queries must use IsUnread, and renaming the C# property leaves the stored
        /// field name unchanged.
        /// </summary>
        [Nest.Boolean(Name = "IsUnread")]
        public bool UnRead
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._unRead;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._unRead = value;
            }
        }

        /// <summary>
        /// Nest.Boolean with Index = false: the value is returned with documents but cannot be
        /// filtered on. The same holds for every boolean below that carries this attribute.
        /// </summary>
        [Nest.Boolean(Index = false)]
        public bool RecipientReassignmentProhibited
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._recipientReassignmentProhibited;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._recipientReassignmentProhibited = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool ReminderPlaySound
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._reminderPlaySound;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._reminderPlaySound = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool ReminderSet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._reminderSet;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._reminderSet = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool ReminderOverrideDefault
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._reminderOverrideDefault;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._reminderOverrideDefault = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool OriginatorDeliveryReportRequested
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._originatorDeliveryReportRequested;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._originatorDeliveryReportRequested = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool NoAging
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._noAging;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._noAging = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool Modified
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._modified;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._modified = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool ReadReceiptRequested
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._readReceiptRequested;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._readReceiptRequested = value;
            }
        }

        /// <summary>
        /// One of the few unattributed booleans, so it stays searchable and can be used as a
        /// filter, unlike its not-indexed neighbours.
        /// </summary>
        public bool Sent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sent = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool AlternateRecipientAllowed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._alternateRecipientAllowed;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._alternateRecipientAllowed = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool AutoForwarded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._autoForwarded;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._autoForwarded = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool HidePaperClip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._hidePaperClip;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._hidePaperClip = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool DownloadPictures
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._downloadPictures;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._downloadPictures = value;
            }
        }

        [Nest.Boolean(Index = false)]
        public bool DeleteAfterSubmit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._deleteAfterSubmit;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._deleteAfterSubmit = value;
            }
        }

        /// <summary>
        /// Unattributed and indexed as a date. An unset reply time is DateTime.MinValue, so a range
        /// query starting from an early date will also match items that never had a reply time.
        /// </summary>
        public DateTime ReplyTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._replyTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._replyTime = value;
            }
        }

        /// <summary>
        /// Indexed separately from Received; a query on one of these dates does not see values set
        /// only on the other.
        /// </summary>
        public DateTime ReceivedDateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._receivedDateTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._receivedDateTime = value;
            }
        }

        /// <summary>
        /// Nest.Date with Index = false keeps the date in the source but out of date-range queries.
        /// The same holds for the other dates below that carry this attribute.
        /// </summary>
        [Nest.Date(Index = false)]
        public DateTime ReminderTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._reminderTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._reminderTime = value;
            }
        }

        /// <summary>
        /// Indexed date. Like the other non-nullable dates, it reads DateTime.MinValue when never
        /// set, so sorting ascending puts such items first.
        /// </summary>
        public DateTime SentOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sentOn;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._sentOn = value;
            }
        }

        public DateTime LastModificationTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._lastModificationTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._lastModificationTime = value;
            }
        }

        public DateTime Received
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._received;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._received = value;
            }
        }

        [Nest.Date(Index = false)]
        public DateTime FlagCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._flagCompleted;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._flagCompleted = value;
            }
        }

        /// <summary>
        /// Nullable, so an unset start-by date can be sent as null instead of DateTime.MinValue.
        /// Code reading it must check HasValue before using Value, or an InvalidOperationException
        /// is thrown.
        /// </summary>
        [Nest.Date(Index = false)]
        public DateTime? FlagStartBy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._flagStartBy;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._flagStartBy = value;
            }
        }

        [Nest.Date(Index = false)]
        public DateTime FlagDueBy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._flagDueBy;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._flagDueBy = value;
            }
        }

        [Nest.Date(Index = false)]
        public DateTime ExpiryTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._expiryTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._expiryTime = value;
            }
        }

        [Nest.Date(Index = false)]
        public DateTime DeferredDeliveryTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._deferredDeliveryTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._deferredDeliveryTime = value;
            }
        }

        /// <summary>
        /// Indexed date, unset value DateTime.MinValue. Not related to LastModificationTime or
        /// SentOn; each is assigned on its own.
        /// </summary>
        public DateTime CreationTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._creationTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._creationTime = value;
            }
        }

        /// <summary>
        /// The setter stores the list reference it is given, not a copy, so later Add or Remove
        /// calls on the caller's list show up here. Unattributed, so it is mapped, unlike the
        /// string TagList.
        /// </summary>
        public List<string> m_TagList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._tagListEntries;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._tagListEntries = value;
            }
        }

        /// <summary>
        /// Not tied to m_TagList in this class: the two lists are assigned separately and can
        /// differ in length, so an index into one says nothing about the other.
        /// </summary>
        public List<string> m_TagDescription
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._tagDescription;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._tagDescription = value;
            }
        }

        /// <summary>
        /// Stores the dictionary reference as given, so its key comparer is whatever the caller's
        /// instance was built with; a dictionary made without a comparer treats header names
        /// case-sensitively. Null is accepted.
        /// </summary>
        public Dictionary<string, ArrayList> m_dictInternetHeaderProps
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._internetHeaderProps;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._internetHeaderProps = value;
            }
        }

        /// <summary>
        /// Assigns nothing, so the object starts fully at defaults and only property setters give
        /// it content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MailItem()
        {
        }
    }
}
