using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Linq;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// A user's To Do task lists and tasks through Graph; items carry Graph TodoTasks. A task's
    /// id is "&lt;list&gt;/&lt;task&gt;"; "ROOT" is the default list, "Tasks".
    /// </summary>
    public class TasksProvider : MicrosoftBaseProvider<TaskItem>, ITaskProvider<TaskItem>
    {
        public const string DefaultListName = "Tasks";

        public override TaskItem Read(ProviderSelect ProviderSelect)
        {
            string[] Parts = ProviderSelect.ItemID.Split('/');
            return Invoke(Client => ToTaskItem(Parts[0], Client.GetTask(UserEmailID, Parts[0], Parts[Parts.Length - 1])), "Error reading task");
        }

        public override IPageIterator<TaskItem> Read(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                var Page = Invoke(Client =>
                {
                    string ListID = ListIDOf(Client, ProviderQuery.ParentID);
                    CollectionPage<TodoTask> Tasks = Client.ListTasks(UserEmailID, ListID, Top, SkipToken);
                    return new { Tasks.NextPageToken, Items = Tasks.Select(Task => ToTaskItem(ListID, Task)).ToList() };
                }, "Error getting task page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Items;
            });
        }

        /// <summary>
        /// Makes the task in the list ParentItemID.
        /// </summary>
        public override TaskItem Write(TaskItem Item)
        {
            TodoTask Task = Item.Item as TodoTask ?? new TodoTask { Title = Item.ItemName };
            return Invoke(Client =>
            {
                string ListID = ListIDOf(Client, Item.ParentItemID);
                return ToTaskItem(ListID, Client.CreateTask(UserEmailID, ListID, Task));
            }, "Error writing task");
        }

        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToFolderItem(Client.GetTaskList(UserEmailID, ListIDOf(Client, ProviderSelect.ItemID))), "Error reading task list");
        }

        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, () => Invoke(Client => Client.ListTaskLists(UserEmailID).Select(ToFolderItem).ToList(), "Error getting task list page data"));
        }

        /// <summary>
        /// Makes the list ItemName; one of that name already there is taken.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            string Name = Item.ItemName ?? (Item.Item as TodoTaskList)?.DisplayName;
            TodoTaskList List;
            try
            {
                List = Invoke(Client => Client.CreateTaskList(UserEmailID, new TodoTaskList { DisplayName = Name }), "Error writing task list");
            }
            catch (ProviderException ex) when (IsConflict(ex))
            {
                List = Invoke(Client => Client.ListTaskLists(UserEmailID).First(l => string.Equals(l.DisplayName, Name, StringComparison.OrdinalIgnoreCase)), "Error writing task list");
            }
            FolderItem Written = ToFolderItem(List);
            Written.Path = Item.Path;
            return Written;
        }

        /// <summary>
        /// "ROOT" (or none) is the default list, made when missing.
        /// </summary>
        private string ListIDOf(GraphServiceClient Client, string ID)
        {
            if (!string.IsNullOrEmpty(ID) && ID != RootID)
                return ID;
            TodoTaskList Default = Client.ListTaskLists(UserEmailID).FirstOrDefault(l => l.DisplayName == DefaultListName)
                ?? Client.CreateTaskList(UserEmailID, new TodoTaskList { DisplayName = DefaultListName });
            return Default.Id;
        }

        private TaskItem ToTaskItem(string ListID, TodoTask Task)
        {
            return new TaskItem(UserEmailID, Task)
            {
                ItemID = ListID + "/" + Task.Id,
                ParentItemID = ListID,
                ItemName = Task.Title,
                ItemDateTime = ToUtc(Task.LastModifiedDateTime ?? Task.CreatedDateTime),
            };
        }

        private FolderItem ToFolderItem(TodoTaskList List)
        {
            return new FolderItem(UserEmailID, List)
            {
                ItemID = List.Id,
                ItemName = List.DisplayName,
                ParentItemID = RootID,
                FolderType = FolderType.Task,
                Path = "\\" + List.DisplayName,
            };
        }
    }
}
