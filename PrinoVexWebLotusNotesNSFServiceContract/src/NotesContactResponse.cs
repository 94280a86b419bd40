/*
 * Carries one contact record and its request outcome as a serializable data contract. It holds
 * contact strings, four dates, a category array and a list of Attachment items, plus ErrorInfo,
 * RequestID, NoteDocumentID and the Result flag. Every property is a plain getter and setter over
 * its own private field, with no validation, conversion or logic linking one field to another, so
 * whatever a caller assigns is exactly what gets serialized. The serializer writes the DataMember
 * properties in ascending Order and uses each property name as the element name. Properties can be
 * set in any order; unset reference members stay null, Result stays false and the DateTime members
 * stay at DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract
{
	/// <summary>
	/// DataContract is given no Name or Namespace, so the contract name is the class name and the
	/// contract namespace is derived from the CLR namespace. Renaming the class or moving it to
	/// another namespace therefore changes the serialized form that both sides must agree on. Only
	/// the properties marked DataMember are serialized, and the serializer reads and writes them
	/// through their accessors rather than through the unmarked private fields.
	/// </summary>
	[DataContract]
	public class NotesContactResponse
	{
		/// <summary>
		/// Each of these fields backs exactly one DataMember property below, and nothing else in
		/// the class reads or writes them. Adding a field on its own adds nothing to the contract
		/// until a marked property exposes it.
		/// </summary>
		private ErrorInfo	_errorInfo;
		private string		_requestID;
		private string		_noteDocumentID;
		private bool		_result;
		private string		_altFullName;
		private string		_firstName;
		private string		_middleInitial;
		private string		_lastName;
		private string		_spouse;
		private string		_comment;
		private string		_companyName;
		private string		_website;
		private string		_manager;
		private string		_department;
		private string		_title;
		private string		_jobTitle;
		private string		_children;
		private string		_mailAddress;
		/// <summary>
		/// DateTime is a value type, so an unassigned birthday is DateTime.MinValue rather than
		/// null. That value is serialized like any other date, and a reader can only tell "not set"
		/// apart by comparing against MinValue. The same holds for _anniversary, _created and
		/// _lastModified.
		/// </summary>
		private DateTime	_birthday;
		/// <summary>
		/// Holds whatever array reference the setter receives; it is null until assigned.
		/// </summary>
		private string[]	_categories;
		private string		_miscPhone2;
		private string		_internetAddress;
		private string		_miscPhone1;
		private string		_officeCity;
		private string		_officeState;
		private string		_officeStreetAddress;
		private string		_officeZip;
		private string		_officeCountry;
		private string		_officePhoneNumber;
		private string		_officePhoneNumber2;
		private string		_streetAddress;
		private string		_city;
		private string		_state;
		private string		_country;
		private string		_zip;
		private string		_cellPhoneNumber;
		private string		_homePhoneNumber2;
		private string		_phoneNumber;
		private string		_otherStreetAddress;
		private string		_otherCity;
		private string		_otherState;
		private string		_otherCountry;
		private string		_otherZip;
		private string		_assistant;
		private string		_confidential;
		private string		_suffix;
		private string		_miscPhone3;
		private string		_work2email;
		private string		_email5;
		private string		_dspPager;
		private string		_phoneNumber6;
		private string		_homeFaxPhoneNumber;
		private string		_officeFaxPhoneNumber;
		private string		_phone7;
		private string		_phLabel7;
		private string		_phone8;
		private string		_phLabel8;
		private string		_phone9;
		private string		_phLabel9;
		private string		_phone10;
		private string		_phLabel10;
		private string		_fullName;
		private string		_shortName;
		private string		_mailDomain;
		private string		_dspNameDisplayPref;
		private string		_altFullNameSort;
		private string		_email1;
		private string		_sametimeLogin;
		private string		_listDescription;
		private DateTime	_anniversary;
		private string		_cLabel1;
		private string		_custom1;
		private string		_cLabel2;
		private string		_custom2;
		private string		_cLabel3;
		private string		_custom3;
		private string		_certificate;
		private string		_publicKey;
		private string		_blogsite;
		private string		_briefcase;
		private string		_mailSystem;
		private string		_location;
		private string		_logo;
		private DateTime	_created;
		private DateTime	_lastModified;
		/// <summary>
		/// Null until a caller assigns a list; the class never creates one itself.
		/// </summary>
		private List<Attachment>	_attachmentList;
		private string		_eLabel1;
		private string		_eLabel2;
		private string		_eLabel3;
		private string		_eLabel4;
		private string		_eLabel5;
		private string		_phoneNumber10;
		private string		_phoneNumber9;
		private string		_phoneNumber8;

		/// <summary>
		/// Order 1 makes ErrorInfo the first element written. The serializer sorts members by
		/// Order, so the numbers fix the element sequence regardless of where a property sits in
		/// this file.
		/// </summary>
		[DataMember(Order = 1)]
		public ErrorInfo ErrorInfo
		{
			get
			{
				return _errorInfo;
			}
			set
			{
				_errorInfo = value;
			}
		}

		[DataMember(Order = 2)]
		public string RequestID
		{
			get
			{
				return _requestID;
			}
			set
			{
				_requestID = value;
			}
		}

		[DataMember(Order = 3)]
		public string NoteDocumentID
		{
			get
			{
				return _noteDocumentID;
			}
			set
			{
				_noteDocumentID = value;
			}
		}

		/// <summary>
		/// Left unassigned, Result serializes as false, so a response that is never filled in reads
		/// as a failed result.
		/// </summary>
		[DataMember(Order = 4)]
		public bool Result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
			}
		}

		[DataMember(Order = 5)]
		public string AltFullName
		{
			get
			{
				return _altFullName;
			}
			set
			{
				_altFullName = value;
			}
		}

		[DataMember(Order = 6)]
		public string FirstName
		{
			get
			{
				return _firstName;
			}
			set
			{
				_firstName = value;
			}
		}

		[DataMember(Order = 7)]
		public string MiddleInitial
		{
			get
			{
				return _middleInitial;
			}
			set
			{
				_middleInitial = value;
			}
		}

		[DataMember(Order = 8)]
		public string LastName
		{
			get
			{
				return _lastName;
			}
			set
			{
				_lastName = value;
			}
		}

		[DataMember(Order = 9)]
		public string Spouse
		{
			get
			{
				return _spouse;
			}
			set
			{
				_spouse = value;
			}
		}

		[DataMember(Order = 10)]
		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				_comment = value;
			}
		}

		[DataMember(Order = 11)]
		public string CompanyName
		{
			get
			{
				return _companyName;
			}
			set
			{
				_companyName = value;
			}
		}

		[DataMember(Order = 12)]
		public string Website
		{
			get
			{
				return _website;
			}
			set
			{
				_website = value;
			}
		}

		[DataMember(Order = 13)]
		public string Manager
		{
			get
			{
				return _manager;
			}
			set
			{
				_manager = value;
			}
		}

		[DataMember(Order = 14)]
		public string Department
		{
			get
			{
				return _department;
			}
			set
			{
				_department = value;
			}
		}

		[DataMember(Order = 15)]
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}

		[DataMember(Order = 16)]
		public string JobTitle
		{
			get
			{
				return _jobTitle;
			}
			set
			{
				_jobTitle = value;
			}
		}

		[DataMember(Order = 17)]
		public string Children
		{
			get
			{
				return _children;
			}
			set
			{
				_children = value;
			}
		}

		[DataMember(Order = 18)]
		public string MailAddress
		{
			get
			{
				return _mailAddress;
			}
			set
			{
				_mailAddress = value;
			}
		}

		[DataMember(Order = 19)]
		public DateTime Birthday
		{
			get
			{
				return _birthday;
			}
			set
			{
				_birthday = value;
			}
		}

		/// <summary>
		/// The setter stores the caller's array reference and the getter returns that same array,
		/// so changing an element through either side changes what this response will serialize.
		/// </summary>
		[DataMember(Order = 20)]
		public string[] Categories
		{
			get
			{
				return _categories;
			}
			set
			{
				_categories = value;
			}
		}

		/// <summary>
		/// The element name is taken from the property name exactly, including the lower-case first
		/// letter. Renaming the property to Pascal case would change the serialized name unless
		/// DataMember is given a Name matching the old one. The same applies to miscPhone1,
		/// miscPhone3, work2email, dspPager and the other lower-case members.
		/// </summary>
		[DataMember(Order = 21)]
		public string miscPhone2
		{
			get
			{
				return _miscPhone2;
			}
			set
			{
				_miscPhone2 = value;
			}
		}

		[DataMember(Order = 22)]
		public string InternetAddress
		{
			get
			{
				return _internetAddress;
			}
			set
			{
				_internetAddress = value;
			}
		}

		[DataMember(Order = 23)]
		public string miscPhone1
		{
			get
			{
				return _miscPhone1;
			}
			set
			{
				_miscPhone1 = value;
			}
		}

		[DataMember(Order = 24)]
		public string OfficeCity
		{
			get
			{
				return _officeCity;
			}
			set
			{
				_officeCity = value;
			}
		}

		[DataMember(Order = 25)]
		public string OfficeState
		{
			get
			{
				return _officeState;
			}
			set
			{
				_officeState = value;
			}
		}

		[DataMember(Order = 26)]
		public string OfficeStreetAddress
		{
			get
			{
				return _officeStreetAddress;
			}
			set
			{
				_officeStreetAddress = value;
			}
		}

		[DataMember(Order = 27)]
		public string OfficeZip
		{
			get
			{
				return _officeZip;
			}
			set
			{
				_officeZip = value;
			}
		}

		[DataMember(Order = 28)]
		public string OfficeCountry
		{
			get
			{
				return _officeCountry;
			}
			set
			{
				_officeCountry = value;
			}
		}

		[DataMember(Order = 29)]
		public string OfficePhoneNumber
		{
			get
			{
				return _officePhoneNumber;
			}
			set
			{
				_officePhoneNumber = value;
			}
		}

		[DataMember(Order = 30)]
		public string OfficePhoneNumber2
		{
			get
			{
				return _officePhoneNumber2;
			}
			set
			{
				_officePhoneNumber2 = value;
			}
		}

		[DataMember(Order = 31)]
		public string StreetAddress
		{
			get
			{
				return _streetAddress;
			}
			set
			{
				_streetAddress = value;
			}
		}

		[DataMember(Order = 32)]
		public string City
		{
			get
			{
				return _city;
			}
			set
			{
				_city = value;
			}
		}

		[DataMember(Order = 33)]
		public string State
		{
			get
			{
				return _state;
			}
			set
			{
				_state = value;
			}
		}

		[DataMember(Order = 34)]
		public string Country
		{
			get
			{
				return _country;
			}
			set
			{
				_country = value;
			}
		}

		[DataMember(Order = 35)]
		public string Zip
		{
			get
			{
				return _zip;
			}
			set
			{
				_zip = value;
			}
		}

		[DataMember(Order = 36)]
		public string CellPhoneNumber
		{
			get
			{
				return _cellPhoneNumber;
			}
			set
			{
				_cellPhoneNumber = value;
			}
		}

		[DataMember(Order = 37)]
		public string HomePhoneNumber2
		{
			get
			{
				return _homePhoneNumber2;
			}
			set
			{
				_homePhoneNumber2 = value;
			}
		}

		[DataMember(Order = 38)]
		public string PhoneNumber
		{
			get
			{
				return _phoneNumber;
			}
			set
			{
				_phoneNumber = value;
			}
		}

		[DataMember(Order = 39)]
		public string OtherStreetAddress
		{
			get
			{
				return _otherStreetAddress;
			}
			set
			{
				_otherStreetAddress = value;
			}
		}

		[DataMember(Order = 40)]
		public string OtherCity
		{
			get
			{
				return _otherCity;
			}
			set
			{
				_otherCity = value;
			}
		}

		[DataMember(Order = 41)]
		public string OtherState
		{
			get
			{
				return _otherState;
			}
			set
			{
				_otherState = value;
			}
		}

		[DataMember(Order = 42)]
		public string OtherCountry
		{
			get
			{
				return _otherCountry;
			}
			set
			{
				_otherCountry = value;
			}
		}

		[DataMember(Order = 43)]
		public string OtherZip
		{
			get
			{
				return _otherZip;
			}
			set
			{
				_otherZip = value;
			}
		}

		[DataMember(Order = 44)]
		public string Assistant
		{
			get
			{
				return _assistant;
			}
			set
			{
				_assistant = value;
			}
		}

		[DataMember(Order = 45)]
		public string Confidential
		{
			get
			{
				return _confidential;
			}
			set
			{
				_confidential = value;
			}
		}

		[DataMember(Order = 46)]
		public string Suffix
		{
			get
			{
				return _suffix;
			}
			set
			{
				_suffix = value;
			}
		}

		[DataMember(Order = 47)]
		public string miscPhone3
		{
			get
			{
				return _miscPhone3;
			}
			set
			{
				_miscPhone3 = value;
			}
		}

		[DataMember(Order = 48)]
		public string work2email
		{
			get
			{
				return _work2email;
			}
			set
			{
				_work2email = value;
			}
		}

		/// <summary>
		/// The property name carries the underscore while its field _email5 does not; only the
		/// property name reaches the serialized form.
		/// </summary>
		[DataMember(Order = 49)]
		public string email_5
		{
			get
			{
				return _email5;
			}
			set
			{
				_email5 = value;
			}
		}

		[DataMember(Order = 50)]
		public string dspPager
		{
			get
			{
				return _dspPager;
			}
			set
			{
				_dspPager = value;
			}
		}

		[DataMember(Order = 51)]
		public string PhoneNumber_6
		{
			get
			{
				return _phoneNumber6;
			}
			set
			{
				_phoneNumber6 = value;
			}
		}

		[DataMember(Order = 52)]
		public string HomeFaxPhoneNumber
		{
			get
			{
				return _homeFaxPhoneNumber;
			}
			set
			{
				_homeFaxPhoneNumber = value;
			}
		}

		/// <summary>
		/// The element is named OfficeFAXPhoneNumber, following the property's casing, not the
		/// _officeFaxPhoneNumber spelling of its field.
		/// </summary>
		[DataMember(Order = 53)]
		public string OfficeFAXPhoneNumber
		{
			get
			{
				return _officeFaxPhoneNumber;
			}
			set
			{
				_officeFaxPhoneNumber = value;
			}
		}

		/// <summary>
		/// Orders 54 to 61 alternate phone_N and PhLabel_N for N from 7 to 10, so each number's
		/// value is written immediately before the label with the same number. For example, phone_7
		/// is 54 and PhLabel_7 is 55.
		/// </summary>
		[DataMember(Order = 54)]
		public string phone_7
		{
			get
			{
				return _phone7;
			}
			set
			{
				_phone7 = value;
			}
		}

		[DataMember(Order = 55)]
		public string PhLabel_7
		{
			get
			{
				return _phLabel7;
			}
			set
			{
				_phLabel7 = value;
			}
		}

		[DataMember(Order = 56)]
		public string phone_8
		{
			get
			{
				return _phone8;
			}
			set
			{
				_phone8 = value;
			}
		}

		[DataMember(Order = 57)]
		public string PhLabel_8
		{
			get
			{
				return _phLabel8;
			}
			set
			{
				_phLabel8 = value;
			}
		}

		[DataMember(Order = 58)]
		public string phone_9
		{
			get
			{
				return _phone9;
			}
			set
			{
				_phone9 = value;
			}
		}

		[DataMember(Order = 59)]
		public string PhLabel_9
		{
			get
			{
				return _phLabel9;
			}
			set
			{
				_phLabel9 = value;
			}
		}

		[DataMember(Order = 60)]
		public string phone_10
		{
			get
			{
				return _phone10;
			}
			set
			{
				_phone10 = value;
			}
		}

		[DataMember(Order = 61)]
		public string PhLabel_10
		{
			get
			{
				return _phLabel10;
			}
			set
			{
				_phLabel10 = value;
			}
		}

		[DataMember(Order = 62)]
		public string FullName
		{
			get
			{
				return _fullName;
			}
			set
			{
				_fullName = value;
			}
		}

		[DataMember(Order = 63)]
		public string ShortName
		{
			get
			{
				return _shortName;
			}
			set
			{
				_shortName = value;
			}
		}

		[DataMember(Order = 64)]
		public string MailDomain
		{
			get
			{
				return _mailDomain;
			}
			set
			{
				_mailDomain = value;
			}
		}

		[DataMember(Order = 65)]
		public string dspNameDisplayPref
		{
			get
			{
				return _dspNameDisplayPref;
			}
			set
			{
				_dspNameDisplayPref = value;
			}
		}

		[DataMember(Order = 66)]
		public string AltFullNameSort
		{
			get
			{
				return _altFullNameSort;
			}
			set
			{
				_altFullNameSort = value;
			}
		}

		[DataMember(Order = 67)]
		public string email_1
		{
			get
			{
				return _email1;
			}
			set
			{
				_email1 = value;
			}
		}

		[DataMember(Order = 68)]
		public string SametimeLogin
		{
			get
			{
				return _sametimeLogin;
			}
			set
			{
				_sametimeLogin = value;
			}
		}

		[DataMember(Order = 69)]
		public string ListDescription
		{
			get
			{
				return _listDescription;
			}
			set
			{
				_listDescription = value;
			}
		}

		/// <summary>
		/// Like Birthday, an unassigned Anniversary is DateTime.MinValue, not null.
		/// </summary>
		[DataMember(Order = 70)]
		public DateTime Anniversary
		{
			get
			{
				return _anniversary;
			}
			set
			{
				_anniversary = value;
			}
		}

		/// <summary>
		/// Orders 71 to 76 alternate CLabelN and CustomN, so CLabel1 is written at 71 and Custom1
		/// at 72, and the same pattern follows for 2 and 3.
		/// </summary>
		[DataMember(Order = 71)]
		public string CLabel1
		{
			get
			{
				return _cLabel1;
			}
			set
			{
				_cLabel1 = value;
			}
		}

		[DataMember(Order = 72)]
		public string Custom1
		{
			get
			{
				return _custom1;
			}
			set
			{
				_custom1 = value;
			}
		}

		[DataMember(Order = 73)]
		public string CLabel2
		{
			get
			{
				return _cLabel2;
			}
			set
			{
				_cLabel2 = value;
			}
		}

		[DataMember(Order = 74)]
		public string Custom2
		{
			get
			{
				return _custom2;
			}
			set
			{
				_custom2 = value;
			}
		}

		[DataMember(Order = 75)]
		public string CLabel3
		{
			get
			{
				return _cLabel3;
			}
			set
			{
				_cLabel3 = value;
			}
		}

		[DataMember(Order = 76)]
		public string Custom3
		{
			get
			{
				return _custom3;
			}
			set
			{
				_custom3 = value;
			}
		}

		[DataMember(Order = 77)]
		public string Certificate
		{
			get
			{
				return _certificate;
			}
			set
			{
				_certificate = value;
			}
		}

		[DataMember(Order = 78)]
		public string PublicKey
		{
			get
			{
				return _publicKey;
			}
			set
			{
				_publicKey = value;
			}
		}

		[DataMember(Order = 79)]
		public string Blogsite
		{
			get
			{
				return _blogsite;
			}
			set
			{
				_blogsite = value;
			}
		}

		[DataMember(Order = 80)]
		public string Briefcase
		{
			get
			{
				return _briefcase;
			}
			set
			{
				_briefcase = value;
			}
		}

		[DataMember(Order = 81)]
		public string MailSystem
		{
			get
			{
				return _mailSystem;
			}
			set
			{
				_mailSystem = value;
			}
		}

		[DataMember(Order = 82)]
		public string Location
		{
			get
			{
				return _location;
			}
			set
			{
				_location = value;
			}
		}

		[DataMember(Order = 83)]
		public string Logo
		{
			get
			{
				return _logo;
			}
			set
			{
				_logo = value;
			}
		}

		/// <summary>
		/// The Order values jump from 83 to 89 here. The serializer only compares Order values, so
		/// the gap has no effect on the output. A member later given a number from 84 to 88 would
		/// be written between Logo and Created.
		/// </summary>
		[DataMember(Order = 89)]
		public DateTime Created
		{
			get
			{
				return _created;
			}
			set
			{
				_created = value;
			}
		}

		/// <summary>
		/// Nothing in this class stamps Created or LastModified; both hold only what a caller
		/// assigns and are MinValue otherwise.
		/// </summary>
		[DataMember(Order = 90)]
		public DateTime LastModified
		{
			get
			{
				return _lastModified;
			}
			set
			{
				_lastModified = value;
			}
		}

		/// <summary>
		/// The getter returns the stored list itself, not a copy, so adding or removing attachments
		/// through it changes this response directly.
		/// </summary>
		[DataMember(Order = 91)]
		public List<Attachment> AttachmentList
		{
			get
			{
				return _attachmentList;
			}
			set
			{
				_attachmentList = value;
			}
		}

		/// <summary>
		/// ELabel1 to ELabel5 take the consecutive Orders 92 to 96 and are written in numeric
		/// order.
		/// </summary>
		[DataMember(Order = 92)]
		public string ELabel1
		{
			get
			{
				return _eLabel1;
			}
			set
			{
				_eLabel1 = value;
			}
		}

		[DataMember(Order = 93)]
		public string ELabel2
		{
			get
			{
				return _eLabel2;
			}
			set
			{
				_eLabel2 = value;
			}
		}

		[DataMember(Order = 94)]
		public string ELabel3
		{
			get
			{
				return _eLabel3;
			}
			set
			{
				_eLabel3 = value;
			}
		}

		[DataMember(Order = 95)]
		public string ELabel4
		{
			get
			{
				return _eLabel4;
			}
			set
			{
				_eLabel4 = value;
			}
		}

		[DataMember(Order = 96)]
		public string ELabel5
		{
			get
			{
				return _eLabel5;
			}
			set
			{
				_eLabel5 = value;
			}
		}

		/// <summary>
		/// PhoneNumber_10, PhoneNumber_9 and PhoneNumber_8 take Orders 97 to 99, so they are
		/// written in descending number order at the very end of the contract. They are separate
		/// members with their own fields, apart from phone_8 to phone_10 at Orders 56 to 60.
		/// Setting one of these never changes the other.
		/// </summary>
		[DataMember(Order = 97)]
		public string PhoneNumber_10
		{
			get
			{
				return _phoneNumber10;
			}
			set
			{
				_phoneNumber10 = value;
			}
		}

		[DataMember(Order = 98)]
		public string PhoneNumber_9
		{
			get
			{
				return _phoneNumber9;
			}
			set
			{
				_phoneNumber9 = value;
			}
		}

		[DataMember(Order = 99)]
		public string PhoneNumber_8
		{
			get
			{
				return _phoneNumber8;
			}
			set
			{
				_phoneNumber8 = value;
			}
		}

		/// <summary>
		/// The constructor does nothing, so every field starts at its type default.
		/// DataContractSerializer does not run constructors when it deserializes an object, so any
		/// initialization added here would apply only to instances created with new, not to
		/// received ones.
		/// </summary>
		public NotesContactResponse()
		{
		}
	}
}
