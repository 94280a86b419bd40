using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// An Exchange mailbox holds no documents. The facade sets this provider up for each resource
    /// beside the mail provider; it lists nothing (BaseProvider's reads refuse).
    /// </summary>
    public class DocumentProvider : BaseProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        bool IDocumentProvider<DocumentItem>.ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            throw new NotSupportedException("Exchange holds no documents");
        }

        bool IDocumentProvider<DocumentItem>.WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            throw new NotSupportedException("Exchange holds no documents");
        }

        List<FolderItem> IDocumentProvider<DocumentItem>.GetDriveList()
        {
            throw new NotSupportedException("Exchange holds no documents");
        }
    }
}
