/*
 * Lists Lotus Notes users and builds per-user metadata, either from a live Domino server through
 * the NSF gRPC service or from a folder of NSF files described by a CSV mapping. UserIterator
 * supplies the user list as a single page: from the CSV during Initialize in file-system mode, or
 * from one GetDominoMailBoxes call in GetPageData in live mode. GetUserMetaData caches that list
 * in UserDataList, and Read(ProviderSelect) then uses the cache in live mode to map an email to an
 * NSF path before requesting that one mailbox. Initialize must run first, since it creates the
 * NSFServiceWrapper that every live call uses.
 */
using Grpc.Core;
using log4net;
using PrinoVex.Web.Common;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.ScannerDataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using PrinoVex.Web.ScannerDataProvider.Repositories;
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using PrinoVex.Web.DataProvider;

namespace PrinoVex.Web.LotusNotes
{
    public class ServerConfig
    {
        public readonly int PortNumber;
        public ServerConfig(int PortNumber)
        {
            this.PortNumber = PortNumber;
        }
    }
    public class UserProvider : LotusNotesBaseProvider<UserItem>, IUserProvider<UserItem>
    {
        /// <summary>
        /// Cache of the iterator's users, filled lazily by GetUserMetaData; in live mode
        /// Read(ProviderSelect) only contacts the server once this is non-null, otherwise it falls
        /// through and returns null.
        /// </summary>
        private List<UserItem> UserDataList;

        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                if (Authenticator.AuthenticationConfig.IsLiveMailbox)
                {
                    // Passed by ref to InvokeApiCall and captured by the lambda, so any value the
                    // helper sets feeds the next deadline: 1 gives 6 seconds, 2 gives 12.
                    int ExternalRetryFactor = 1;
                    string Path = null;
                    if (UserDataList != null)
                    {
                        var UDI = UserDataList?.FindAll(x => x.UserEmailID == ProviderSelect.ItemID);
                        // Take the cached NSF path of the first entry with this email; with no
                        // match, the ItemID itself is sent as the NSF name.
                        if (UDI != null && UDI.Count > 0)
                        {
                            Path = UDI[0].Path;
                        }
                        else
                        {
                            Path = ProviderSelect.ItemID;
                        }

                        var NotesMBResponse = LotusNotesHelper.InvokeApiCall(() =>
                        {
                            var s = NSFServiceWrapper.GetLotusNotesService("");
                            NotesDominoMailBoxRequest NotesDominoMailBoxRequest = new NotesDominoMailBoxRequest
                            {
                                DominoServerIP = Authenticator.AuthenticationConfig.ExchangeServer.ServerIP,
                                LotusNoteClientPassword = Authenticator.AuthenticationConfig.Password,
                                UserNSF = Path
                            };
                            // The call also ends when the provider's cancellation token is
                            // signalled.
                            var callOptions = new CallOptions(
                                deadline: DateTime.UtcNow.AddSeconds(6 * ExternalRetryFactor),
                                cancellationToken: this.ProviderResourceContext.CancellationToken);
                            // .Result blocks this thread until the gRPC call completes.
                            var response = s.GetSingleDominoMailBox(NotesDominoMailBoxRequest, callOptions).Result;
                            return response;
                        }, this.NSFServiceWrapper, 7000, ref ExternalRetryFactor);


                        // A response carrying ErrorInfo becomes an exception, which the catch
                        // below wraps as a ProviderException.
                        if (NotesMBResponse.ErrorInfo == null)
                        {
                            var UserInfo = new UserItem(ProviderSelect.ItemID, NotesMBResponse);
                            // The internal ID comes from the cached entry, and is null when the
                            // lookup used the raw ItemID.
                            UserInfo.UserInternalID = UDI != null && UDI.Count > 0 ? UDI[0].UserInternalID : null;

                            return UserInfo;
                        }
                        else
                        {
                            throw new Exception();
                        }
                    }
                }
                else
                {
                    // File-system mode: the user exists when a folder named after the ItemID
                    // exists under the configured root; otherwise null is returned.
                    var NSFUser = Authenticator.AuthenticationConfig.FileSystem.FolderPath + "/" + ProviderSelect.ItemID;
                    if (Directory.Exists(NSFUser))
                    {
                        var UserInfo = new UserItem(ProviderSelect.ItemID, NSFUser);
                        return UserInfo;
                    }
                }
            }
            catch (Exception Ex)
            {
                // All failures, the ErrorInfo case included, surface with the ErrorReadingUsers
                // code and the original exception attached.
                throw new Common.ProviderException("Error reading user", new Error(ErrorCode.ErrorReadingUsers, Ex));
            }

            return null;
        }

        public override ScannerDataProvider.Model.WorkLoadType GetLotusDocumentType()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates and initializes the NSF service wrapper that the live-mode calls here and in
        /// UserIterator rely on, and returns this so calls can be chained.
        /// </summary>
        public override IProvider<UserItem> Initialize()
        {
            NSFServiceWrapper = new NSFServiceWrapper(Authenticator.AuthenticationConfig);
            NSFServiceWrapper.Initialize(Logger);
            return this;
        }

        /// <summary>
        /// In live mode, first ensures the user cache exists and, for a cached user, points the
        /// repository at that user's workload database and records the mailbox path; then builds
        /// metadata with Email, Calendar and Contact all enabled.
        /// </summary>
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            if (Authenticator.AuthenticationConfig.IsLiveMailbox)
            {
                if (UserDataList == null)
                {
                    // The iterator's HasNextPage is always false, so the loop body runs exactly
                    // once and the cache holds the single page.
                    var Itr = this.Read(new ProviderQuery() { });
                    do
                    {
                        UserDataList = new List<UserItem>();
                        UserDataList.AddRange(Itr.GetPageData());
                    }
                    while (Itr.HasNextPage());
                }
                var UDI = UserDataList.FindAll(x => x.UserEmailID == UserItem.UserEmailID);

                if (UDI != null && UDI.Count > 0)
                {
                    var path = new string[] { UDI[0].Path };
                    User UserResourceEntity = new User
                    {
                        SourceEmailID = UserItem.UserEmailID
                    };

                    // The repository must point at this user's NSF workload database before
                    // UpdateFiles stores the cached mailbox path in it.
                    LotusNotesRepository = new ScannerFileWorkLoadRepository(
                        new RepositoryContext(
                            DataProviderHelper.GetResourceWorkLoadDatabasePath(
                                "Users", "Migration_Default", UserItem.UserEmailID, "NSF"),
                                ResourceDBType.FileWorkLoad));

                    UpdateFiles(UserResourceEntity, path);
                }
            }

            var Response = new UserMetaData(UserItem.UserEmailID);
            UserAppMetaData UserAppMetaData = new UserAppMetaData(UserItem.UserEmailID);
            Response.SetUserAppMetaData(UserAppMetaData);
            UserAppMetaData.Email = new AppMetaData();

            UserAppMetaData.Calendar = new AppMetaData();

            UserAppMetaData.Contact = new AppMetaData();

            string NSFUser = Authenticator.AuthenticationConfig.FileSystem.FolderPath + "/" + UserItem.UserEmailID;
            if (Authenticator.AuthenticationConfig.IsLiveMailbox)
            {
                Response.SetIsUserExist(true);

                UserAppMetaData.Email.Enabled = true;
                UserAppMetaData.Calendar.Enabled = true;
                UserAppMetaData.Contact.Enabled = true;
            }
            else
            {
                // Directory.GetFiles throws if the user's folder is missing, and counts only *.nsf
                // files directly inside it.
                var FileCount = Directory.GetFiles(NSFUser, "*.nsf").Length;
                Response.SetIsUserExist(true); 
                Response.SetFolderPath(Authenticator.AuthenticationConfig.FileSystem.FolderPath + "/" + UserItem.UserEmailID);                    
                UserAppMetaData.Email.Enabled= true;
                UserAppMetaData.Calendar.Enabled = true;
                UserAppMetaData.Contact.Enabled= true;

                Response.SetFileCount(FileCount);
                // A folder without NSF files yields null rather than metadata, even though the
                // response was already filled in.
                if (FileCount == 0) return null;
            }
            return Response;
        }

        public bool IsAdminUser(UserItem UserItem)
        {
            throw new NotImplementedException();
        }

        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            // The iterator takes the provider so it can reach its service wrapper, authenticator
            // and user email.
            UserIterator UserIterator = new UserIterator(this);
            UserIterator.Initialize(ProviderQuery);
            return UserIterator;
        }

        #region UserIterator
        /// <summary>
        /// Yields the whole user list as one page; where the list comes from depends on
        /// IsLiveMailbox.
        /// </summary>
        public class UserIterator : BasePageIterator<UserItem>
        {
            private List<UserItem> UsersList;
            readonly UserProvider Context;

            public UserIterator(UserProvider Context)
            {
                this.Context = Context;
                // Copying Authenticator is required because Initialize and GetPageData read it
                // through the base iterator, not through Context.
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            public override List<UserItem> GetPageData()
            {
                var ExternalRetryFactor = 1;
                if (Authenticator.AuthenticationConfig.IsLiveMailbox)
                {
                    // Each NSFUserDetails entry becomes a UserItem whose ItemName is the email,
                    // Path the NSF file path and UserInternalID the CN value; in file mode nothing
                    // is added and the list from Initialize is returned.
                    foreach (var UsrInfo in LotusNotesHelper.InvokeApiCall(() =>
                    {
                        var s = Context.NSFServiceWrapper.GetLotusNotesService("");
                        // The deadline is 100 seconds per retry factor, so 1 gives 100 seconds and
                        // 2 gives 200.
                        var callOptions = new CallOptions(deadline: DateTime.UtcNow.AddSeconds(100 * ExternalRetryFactor));

                        // UserNSF is left null here, unlike the single-mailbox request in Read.
                        var response = s.GetDominoMailBoxes(new NotesDominoMailBoxRequest
                        {
                            DominoServerIP = Context.Authenticator.AuthenticationConfig.ExchangeServer.ServerIP,
                            LotusNoteClientPassword = Context.Authenticator.AuthenticationConfig.Password,
                            UserNSF = null

                        }, callOptions).Result;

                        return response;
                    }, Context.NSFServiceWrapper, 70000, ref ExternalRetryFactor).NSFUserDetails
                        .Select(obj => new UserItem(obj.UserEmailID, obj)
                        {
                            ItemName = obj.UserEmailID,
                            Path = obj.FilePath,
                            UserInternalID = obj.CNValue
                        }))
                        UsersList.Add(UsrInfo);
                }
                return UsersList;
            }

            public override bool HasNextPage()
            {
                // All users are delivered in one page.
                return false;
            }

            /// <summary>
            /// Resets the list, then in file mode loads users from NSFUserMapping.csv under the
            /// configured folder; returns false only when that file is missing.
            /// </summary>
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                UsersList = new List<UserItem>();
                bool Response = true;
                bool Result = false;

                try
                {
                    if (!Authenticator.AuthenticationConfig.IsLiveMailbox)
                    {
                        var MappingFile = Authenticator.AuthenticationConfig.FileSystem.FolderPath + "/NSFUserMapping.csv";

                        if (!System.IO.File.Exists(MappingFile)) return false;

                        using (StreamReader sr = new StreamReader(MappingFile))
                        {
                            while (!sr.EndOfStream)
                            {
                                var strLine = sr.ReadLine();
                                // Response starts true, so the first CSV line is treated as a
                                // header and skipped.
                                if (Response)
                                {
                                    Response = false;
                                    continue;
                                }
                                var values = strLine.Split(',');
                                if (values.Length > 1 && !UsersList.Any(x => x.UserEmailID == values[0]))
                                {
                                    UserItem U = new UserItem(values[0]);
                                    // With three or more columns the user is still added, but
                                    // without an internal ID.
                                    if (values.Length == 2)
                                    {
                                        U.UserInternalID = values[1];
                                    }
                                    UsersList.Add(U);
                                }
                            }
                        }
                    }
                    // Live mode reaches here without loading anything; GetPageData fetches its
                    // users later.
                    Result = true;
                }
                catch (Exception ex)
                {
                    throw new Common.ProviderException("Error initialize user provider iterator", new Error(ErrorCode.ProviderInitializationError, ex));
                }

                return Result;
            }
        }

        #endregion UserIterator
    }
}
