namespace PrinoVex.Web.Common
{
    public class AppMetaData
    {
        public bool? Enabled { get; set; }
    }

    /// <summary>
    /// Which workloads a user has; PermissionUtil reads the properties by workload name, and a
    /// workload a provider does not know stays null.
    /// </summary>
    public class UserAppMetaData
    {
        public string UserEmailID { get; private set; }
        public AppMetaData Email { get; set; }
        public AppMetaData Calendar { get; set; }
        public AppMetaData Contact { get; set; }
        public AppMetaData Document { get; set; }

        public UserAppMetaData(string UserEmailID)
        {
            this.UserEmailID = UserEmailID;
        }
    }

    public class UserMetaData
    {
        public string UserEmailID { get; private set; }
        public bool IsUserExists { get; private set; }
        public bool IsActive { get; private set; }
        public UserAppMetaData UserAppMetaData { get; private set; }
        public string FolderPath { get; private set; }
        public int FileCount { get; private set; }

        public UserMetaData(string UserEmailID)
        {
            this.UserEmailID = UserEmailID;
        }

        public UserMetaData SetIsUserExist(bool IsUserExists)
        {
            this.IsUserExists = IsUserExists;
            return this;
        }

        public UserMetaData SetIsActive(bool IsActive)
        {
            this.IsActive = IsActive;
            return this;
        }

        public UserMetaData SetUserAppMetaData(UserAppMetaData UserAppMetaData)
        {
            this.UserAppMetaData = UserAppMetaData;
            return this;
        }

        public UserMetaData SetFolderPath(string FolderPath)
        {
            this.FolderPath = FolderPath;
            return this;
        }

        public UserMetaData SetFileCount(int FileCount)
        {
            this.FileCount = FileCount;
            return this;
        }
    }
}
