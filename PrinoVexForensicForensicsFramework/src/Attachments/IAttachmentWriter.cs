/*
 * Declares a writer that is set up from an attachment writer configuration and stores named byte
 * data, optionally overwriting an existing entry, and returns a string.
 */
namespace PrinoVex.Forensic.ForensicsFramework.Attachments
{
    public interface IAttachmentWriter
    {
        void Initialize(AttachmentWriterConfig AttachmentWriterConfig);
        string Write(string FileName, byte[] Data, bool OverwriteExisting = false);
    }
}
