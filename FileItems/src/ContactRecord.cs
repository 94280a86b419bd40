/*
 * Holds one contact read from a messenger store. It keeps a conversation number, a contact
 * identifier and type, a name, and profile fields such as birth date, phones, emails, mood text
 * and last-online time. All members are public fields with no logic beyond the constructor.
 */
using System;

namespace FileItems
{
    public class ContactRecord : MessangerRecord
    {
        public int m_iConvID;

        public ContactID m_objContactID;

        /// <summary>
        /// Neither this type field nor m_strContactName is set by the constructor, so they keep
        /// their default values until assigned.
        /// </summary>
        public ContactType m_eContactTYpe;


        public String m_strContactName;

        public String SkypeName;
        public String fullName;
        public DateTime Birthdate;
        public String gender;
        public String languge;
        public String country;
        public String city;
        public String phone_home;
        public String phone_office;
        public String phone_mobile;
        public String emails;
        public String Hashed_emails;
        public String about;
        public String avtar;
        public String mood_text;
        public String rich_mood_text;
        public String last_online_timestamp;
        public String display_name;
        public String is_Permanent;
        public ContactRecord()
        {
            this.m_iConvID = 0;
            this.m_objContactID = null;

   
            // Each profile string starts as a fixed lower-case label rather than an empty string;
            // for example, fullName becomes "fullname" and avtar becomes "avatar_image". A field
            // still holding its label has not been filled with contact data. Birthdate instead
            // uses DateTime.MinValue as its unset marker.
            SkypeName = "skypename";
            fullName = "fullname";
            Birthdate = DateTime.MinValue;
            gender = "gender";
            languge = "languages";
            country = "country";
            city = "city";
            phone_home = "phone_home";
            phone_office = "phone_office";
            phone_mobile = "phone_mobile";
            emails = "emails";
            Hashed_emails = "hashed_emails";
            about = "about";
            avtar = "avatar_image";
            mood_text = "mood_text";
            rich_mood_text = "rich_mood_text";
            last_online_timestamp = "lastonline_timestamp";
            display_name = "displayname";
            is_Permanent = "is_permanent";
        }
    }
}
