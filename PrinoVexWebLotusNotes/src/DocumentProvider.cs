using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;

namespace PrinoVex.Web.LotusNotes
{
    /// <summary>
    /// A Notes mailbox is read here for its mail, calendar and contacts only. The facade sets this
    /// provider up for each resource beside the mail provider; it lists nothing (BaseProvider's
    /// reads refuse).
    /// </summary>
    public class DocumentProvider : BaseProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        bool IDocumentProvider<DocumentItem>.ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            throw new NotSupportedException("Lotus Notes holds no documents here");
        }

        bool IDocumentProvider<DocumentItem>.WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            throw new NotSupportedException("Lotus Notes holds no documents here");
        }

        List<FolderItem> IDocumentProvider<DocumentItem>.GetDriveList()
        {
            throw new NotSupportedException("Lotus Notes holds no documents here");
        }
    }
}
