/*
 * Plain data holders for SQLite schema objects: TableID, TriggerID and ViewID each pair an
 * identifier string with the FileID of the file it came from, while Trigger and View carry a name,
 * their ID object and schema text. The copy constructors build a fresh FileID from the source's
 * FileID rather than sharing the reference, and every field is public, so it can be set after
 * construction.
 */
using System;
namespace FileItems
{
    /// <summary>
    /// Serializable marks this type for .NET runtime serialization; TriggerID and ViewID below
    /// carry no such attribute.
    /// </summary>
    [Serializable()]
    public class TableID
    {
        public string m_strTableID;
        public FileID m_objFileID;

        public TableID()
        {
            m_strTableID = null;
            m_objFileID = null;
        }


        public TableID(string p_strTableID, FileID p_FileID)
        {
            m_strTableID = p_strTableID;
            m_objFileID = p_FileID;
        }

        /// <summary>
        /// Dereferences p_ObjTableID without a check, so passing null throws
        /// NullReferenceException; the FileID is rebuilt through FileID's own copy constructor, so
        /// the copy does not share that object.
        /// </summary>
        public TableID(TableID p_ObjTableID)
        {
            m_objFileID = new FileID(p_ObjTableID.m_objFileID);
            m_strTableID = p_ObjTableID.m_strTableID;
        }

    }
}
namespace FileItems
{
    public class Trigger
    {
        public string m_strTriggerName;
        public TriggerID m_ObjTriggerID;
        public string m_strTriggerSchema;
        /// <summary>
        /// No constructor assigns this field, so it stays null until it is set directly.
        /// </summary>
        public string m_strTableName;

        public Trigger()
        {
            m_strTriggerSchema = null;
            m_strTriggerName = null;
            m_ObjTriggerID = null;
        }


        public Trigger(string p_strTriggerName, TriggerID p_ObjTriggerID, string p_strTriggerSchema)
        {
            m_strTriggerName = p_strTriggerName;
            m_ObjTriggerID = p_ObjTriggerID;
            m_strTriggerSchema = p_strTriggerSchema;
        }


    }
}
namespace FileItems
{
    public class TriggerID
    {
        public string m_strTriggerID;
        public FileID m_objFileID;

        public TriggerID()
        {
            m_strTriggerID = null;
            m_objFileID = null;
        }


        public TriggerID(string p_strTriggerID, FileID p_FileID)
        {
            m_strTriggerID = p_strTriggerID;
            m_objFileID = p_FileID;
        }

        /// <summary>
        /// Same copy rule as TableID: a null argument throws, and the FileID is rebuilt rather than
        /// shared.
        /// </summary>
        public TriggerID(TriggerID p_ObjTriggerID)
        {
            m_objFileID = new FileID(p_ObjTriggerID.m_objFileID);
            m_strTriggerID = p_ObjTriggerID.m_strTriggerID;
        }

    }
}
namespace FileItems
{ 
    /// <summary>
    /// Declares no members; being internal, it is visible only inside its own assembly.
    /// </summary>
    internal class VideoCallID
    {
    }
}
namespace FileItems
{
    internal class VideoCallRecord
    {
    }
}
namespace FileItems
{
    public class View
    {
        public string m_strViewName;
        public ViewID m_ObjViewID;
        public string m_strViewSchema;

        public View()
        {
            m_strViewSchema = null;
            m_strViewName = null;
            m_ObjViewID = null;
        }


        public View(string p_strViewName, ViewID p_ObjViewID, string p_strViewSchema)
        {
            m_strViewName = p_strViewName;
            m_ObjViewID = p_ObjViewID;
            m_strViewSchema = p_strViewSchema;
        }

       
    }
}
namespace FileItems
{
    public class ViewID
    {
        public string m_strViewID;
        public FileID m_objFileID;

        public ViewID()
        {
            m_strViewID = null;
            m_objFileID = null;
        }


        public ViewID(string p_strViewID, FileID p_FileID)
        {
            m_strViewID = p_strViewID;
            m_objFileID = p_FileID;
        }

        public ViewID(ViewID p_ObjViewID)
        {
            m_objFileID = new FileID(p_ObjViewID.m_objFileID);
            m_strViewID = p_ObjViewID.m_strViewID;
        }

    }
}
namespace FileItems
{
    /// <summary>
    /// Like VideoCallID, it declares no members and is internal to its assembly.
    /// </summary>
    internal class VoiceMailID
    {
    }
}
namespace FileItems
{
    internal class VoiceMailRecord
    {
    }
}
