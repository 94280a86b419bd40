/*
 * Read-only view of a folder item: name, path, parent folder ID and folder type, on top of the
 * base item fields.
 */
namespace PrinoVex.Forensic.IndexerItems
{
    public interface IFolderItem: IBaseItem
    {
        string Name { get;  }
        string FolderPath { get;  }
        string ParentFolderID { get;  }
        FolderType FolderType { get;  }
        
    }
}
