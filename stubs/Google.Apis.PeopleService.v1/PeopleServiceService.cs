// Stand-in for Google.Apis.PeopleService.v1, which is not served here: the calls the Google
// Workspace provider makes (connections list, get, create contact; contact groups list, create).
// The signed-in user's contacts are files:
//   <user folder>/contacts/<id>.json          a contact (Person) in the People API's JSON form;
//                                             its resourceName is "people/<id>"
//   <user folder>/contacts/groups/<id>.json   a user contact group; resourceName "contactGroups/<id>"
// The system groups myContacts, starred, friends, family and coworkers always exist. A contact's
// groups are its memberships. personFields is required but not applied: contacts come whole.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Services;

namespace Google.Apis.PeopleService.v1
{
    public class PeopleServiceService
    {
        public PeopleServiceService(BaseClientService.Initializer initializer)
        {
            People = new PeopleResource(initializer);
            ContactGroups = new ContactGroupsResource(initializer);
        }

        public virtual PeopleResource People { get; }
        public virtual ContactGroupsResource ContactGroups { get; }
    }

    public class PeopleResource
    {
        private readonly BaseClientService.Initializer m_Initializer;

        public PeopleResource(BaseClientService.Initializer initializer)
        {
            m_Initializer = initializer;
            Connections = new ConnectionsResource(initializer);
        }

        public virtual ConnectionsResource Connections { get; }
        public virtual GetRequest Get(string resourceName) => new GetRequest(m_Initializer, resourceName);
        public virtual CreateContactRequest CreateContact(Person body) => new CreateContactRequest(m_Initializer, body);

        public class ConnectionsResource
        {
            private readonly BaseClientService.Initializer m_Initializer;

            public ConnectionsResource(BaseClientService.Initializer initializer)
            {
                m_Initializer = initializer;
            }

            public virtual ListRequest List(string resourceName) => new ListRequest(m_Initializer, resourceName);

            /// <summary>The user's contacts by resource name, PageSize (default 100, at most 1000) a page.</summary>
            public class ListRequest
            {
                private readonly BaseClientService.Initializer m_Initializer;
                private readonly string m_ResourceName;

                public ListRequest(BaseClientService.Initializer initializer, string resourceName)
                {
                    m_Initializer = initializer;
                    m_ResourceName = resourceName;
                }

                public virtual object PersonFields { get; set; }
                public virtual int? PageSize { get; set; }
                public virtual string PageToken { get; set; }

                public virtual ListConnectionsResponse Execute()
                {
                    if (m_ResourceName != "people/me")
                        throw LocalAccount.Error(LocalContacts.Service, HttpStatusCode.BadRequest, "Only people/me lists connections.");
                    LocalContacts.RequireFields(PersonFields);
                    if (PageSize > 1000)
                        throw LocalAccount.Error(LocalContacts.Service, HttpStatusCode.BadRequest, "Invalid pageSize.");
                    var contacts = LocalContacts.Open(m_Initializer).People();
                    var page = LocalAccount.Page(LocalContacts.Service, contacts, PageSize, 100, PageToken, out string next);
                    return new ListConnectionsResponse { Connections = page.Count > 0 ? page : null, NextPageToken = next, TotalPeople = contacts.Count };
                }
            }
        }

        public class GetRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly string m_ResourceName;

            public GetRequest(BaseClientService.Initializer initializer, string resourceName)
            {
                m_Initializer = initializer;
                m_ResourceName = resourceName;
            }

            public virtual object PersonFields { get; set; }

            public virtual Person Execute()
            {
                LocalContacts.RequireFields(PersonFields);
                string file = LocalContacts.Open(m_Initializer).File(m_ResourceName, "people/", "");
                if (!System.IO.File.Exists(file))
                    throw LocalAccount.Error(LocalContacts.Service, HttpStatusCode.NotFound, "Requested entity was not found.");
                return LocalAccount.Read<Person>(file);
            }
        }

        /// <summary>Adds a contact; the groups of its memberships must exist.</summary>
        public class CreateContactRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly Person m_Body;

            public CreateContactRequest(BaseClientService.Initializer initializer, Person body)
            {
                m_Initializer = initializer;
                m_Body = body;
            }

            public virtual object PersonFields { get; set; }

            public virtual Person Execute()
            {
                var contacts = LocalContacts.Open(m_Initializer);
                if (m_Body == null)
                    throw LocalAccount.Error(LocalContacts.Service, HttpStatusCode.BadRequest, "A contact is needed.");
                var groups = contacts.Groups().Select(g => g.ResourceName).ToList();
                foreach (var membership in m_Body.Memberships ?? new List<Membership>())
                {
                    string group = membership?.ContactGroupMembership?.ContactGroupResourceName;
                    if (!groups.Contains(group))
                        throw LocalAccount.Error(LocalContacts.Service, HttpStatusCode.BadRequest, "Invalid contact group " + group + ".");
                }
                var person = LocalAccount.Copy(m_Body);
                person.ResourceName = "people/c" + LocalAccount.NewId();
                LocalAccount.Write(contacts.File(person.ResourceName, "people/", ""), person);
                return person;
            }
        }
    }

    public class ContactGroupsResource
    {
        private readonly BaseClientService.Initializer m_Initializer;

        public ContactGroupsResource(BaseClientService.Initializer initializer)
        {
            m_Initializer = initializer;
        }

        public virtual ListRequest List() => new ListRequest(m_Initializer);
        public virtual CreateRequest Create(CreateContactGroupRequest body) => new CreateRequest(m_Initializer, body);

        /// <summary>The system groups, then the user's, PageSize (default 30) a page.</summary>
        public class ListRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;

            public ListRequest(BaseClientService.Initializer initializer)
            {
                m_Initializer = initializer;
            }

            public virtual int? PageSize { get; set; }
            public virtual string PageToken { get; set; }

            public virtual ListContactGroupsResponse Execute()
            {
                var groups = LocalContacts.Open(m_Initializer).Groups();
                var page = LocalAccount.Page(LocalContacts.Service, groups, PageSize, 30, PageToken, out string next);
                return new ListContactGroupsResponse { ContactGroups = page, NextPageToken = next };
            }
        }

        /// <summary>Makes a user group; its name must be new.</summary>
        public class CreateRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly CreateContactGroupRequest m_Body;

            public CreateRequest(BaseClientService.Initializer initializer, CreateContactGroupRequest body)
            {
                m_Initializer = initializer;
                m_Body = body;
            }

            public virtual ContactGroup Execute()
            {
                var contacts = LocalContacts.Open(m_Initializer);
                string name = m_Body?.ContactGroup?.Name;
                if (string.IsNullOrWhiteSpace(name))
                    throw LocalAccount.Error(LocalContacts.Service, HttpStatusCode.BadRequest, "A group needs a name.");
                if (contacts.Groups().Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(g.FormattedName, name, StringComparison.OrdinalIgnoreCase)))
                    throw LocalAccount.Error(LocalContacts.Service, HttpStatusCode.Conflict, "Contact group name already exists.");
                var group = new ContactGroup
                {
                    ResourceName = "contactGroups/" + LocalAccount.NewId(),
                    Name = name,
                    FormattedName = name,
                    GroupType = "USER_CONTACT_GROUP"
                };
                LocalAccount.Write(contacts.File(group.ResourceName, "contactGroups/", "groups"), group);
                return group;
            }
        }
    }

    /// <summary>The contacts folder of the signed-in user.</summary>
    internal class LocalContacts
    {
        public const string Service = "people";

        private static readonly string[][] SystemGroups =
        {
            new[] { "myContacts", "My Contacts" }, new[] { "starred", "Starred" }, new[] { "friends", "Friends" },
            new[] { "family", "Family" }, new[] { "coworkers", "Coworkers" }
        };

        private string Root;

        public static LocalContacts Open(BaseClientService.Initializer initializer)
        {
            string user = LocalAccount.SignedInUser(Service, initializer);
            return new LocalContacts { Root = Path.Combine(LocalAccount.UserFolder(Service, user), "contacts") };
        }

        public static void RequireFields(object personFields)
        {
            if (string.IsNullOrEmpty(personFields?.ToString()))
                throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "personFields mask is required.");
        }

        /// <summary>The file of a resource name under its prefix, in the sub-folder given.</summary>
        public string File(string resourceName, string prefix, string folder)
        {
            string id = resourceName != null && resourceName.StartsWith(prefix) ? resourceName.Substring(prefix.Length) : null;
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(new[] { '/', '\\', '.' }) >= 0)
                throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "Invalid resource name " + resourceName + ".");
            return Path.Combine(Root, folder, id + ".json");
        }

        public List<Person> People()
        {
            return (Directory.Exists(Root) ? Directory.GetFiles(Root, "*.json") : new string[0])
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f =>
                {
                    var person = LocalAccount.Read<Person>(f);
                    person.ResourceName = "people/" + Path.GetFileNameWithoutExtension(f);
                    return person;
                }).ToList();
        }

        public List<ContactGroup> Groups()
        {
            var groups = SystemGroups.Select(g => new ContactGroup
            {
                ResourceName = "contactGroups/" + g[0],
                Name = g[0],
                FormattedName = g[1],
                GroupType = "SYSTEM_CONTACT_GROUP"
            }).ToList();
            string folder = Path.Combine(Root, "groups");
            if (Directory.Exists(folder))
            {
                groups.AddRange(Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal).Select(f =>
                {
                    var group = LocalAccount.Read<ContactGroup>(f);
                    group.ResourceName = "contactGroups/" + Path.GetFileNameWithoutExtension(f);
                    group.GroupType = "USER_CONTACT_GROUP";
                    group.FormattedName = group.FormattedName ?? group.Name;
                    return group;
                }));
            }
            return groups;
        }
    }
}
