/*
 * Exposes Google Vault through the document-provider interface, but it lists nothing. Read builds
 * a DocumentIterator whose Initialize starts a Vault export for the query and checks whether an
 * export path came back, yet every page it yields is empty. ReadFolder likewise returns a
 * FolderIterator with no folders, and the chunk and drive members throw NotSupportedException.
 * Both iterators copy UserEmailID and Authenticator from the provider when they are constructed,
 * so they use the provider's values as they stand at that moment.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Storage.v1;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.GoogleVault
{
    public class DocumentProvider : GoogleVaultBaseProvider<DocumentItem>, IDocumentProvider<DocumentItem>  
    {
        #region Single Cell Reads/Writes


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<DocumentItem> Read(ProviderQuery ProviderQuery)
        {
            // Create the result items container  
            var rv = new DocumentIterator(this);
            // Initialize's result, which says whether an export path was obtained, is discarded
            // here, so the caller gets the iterator whether or not the export produced anything.
            rv.Initialize(ProviderQuery);
            return rv;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            // No query work is done for folders: Initialize always returns true, and every page is
            // empty.
            var rv = new FolderIterator(this);
            rv.Initialize(ProviderQuery);
            return rv;
        }

        #endregion

        // No document item is ever listed, so there is no chunk to read; Vault takes no writes.
        bool IDocumentProvider<DocumentItem>.ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            throw new NotSupportedException("Google Vault documents are not read in chunks");
        }

        bool IDocumentProvider<DocumentItem>.WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            throw new NotSupportedException("Google Vault does not write documents");
        }

        List<FolderItem> IDocumentProvider<DocumentItem>.GetDriveList()
        {
            throw new NotSupportedException("Google Vault lists no drives");
        }


        public class DocumentIterator : BasePageIterator<DocumentItem>
        {
            /// <summary>
            /// Kept so that Initialize can hand the owning provider to GetDocuentExportPath.
            /// </summary>
            private readonly DocumentProvider Context;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DocumentIterator(DocumentProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                // A new export object is built on each Initialize call from the credentials copied
                // in the constructor, so no export state carries over between iterators.
                GoogleVaultExport googleVaultExport = new GoogleVaultExport(this.Authenticator,this.UserEmailID);
                googleVaultExport.Initialize(ProviderQuery);
                  // True only when the export returns a non-empty path; both null and empty give
                  // false.
                  if (!string.IsNullOrEmpty(googleVaultExport.GetDocuentExportPath(Context)))
                    return true;
                  return false;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<DocumentItem> GetPageData()
            {
                // Returns a new empty list on every call, even after a successful export, so
                // consumers never receive document items.
                return new List<DocumentItem>();
            }
        }

        public class FolderIterator : BasePageIterator<FolderItem>
        {
            private readonly DocumentProvider Context;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FolderIterator(DocumentProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<FolderItem> GetPageData()
            {
                // Like the document pages, always empty.
                return new List<FolderItem>();
            }
        }
    }
}
