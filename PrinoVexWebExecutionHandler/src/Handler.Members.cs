using log4net;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionHandler.Converter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Members the item steps of Handler call and no other part holds.
    /// </summary>
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        private static readonly ConcurrentDictionary<string, byte> DevicesSecurityGroupLocks = new ConcurrentDictionary<string, byte>();

        /// <summary>
        /// Where the files of items that could not be written are put.
        /// </summary>
        private string WorkLoadFailedFilesDestination => Path.Combine(Helper.GetAppTempFolderPath(), "FailedFiles", Project?.Name ?? string.Empty);

        /// <summary>
        /// The context of the item within the batch being run, found by the item or its ID.
        /// </summary>
        private static ItemContext FindItemContext(ExecutionContext<TResource, TResourceJob> Context, ProviderItem Item)
        {
            return (Context as BatchExecutionContext<TResource, TResourceJob>)?.ToProcessItemsContexts
                .FirstOrDefault(ItemContextObj => ReferenceEquals(ItemContextObj.SourceItem, Item) || ItemContextObj.SourceID == Item?.ItemID);
        }

        /// <summary>
        /// Writes a team member through the converter to the destination, with its item state,
        /// and gives the member back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TeamMemberItem UserItemPostProcessing(ExecutionContext<TResource, TResourceJob> Context, TeamMemberItem SourceTeamMemberItem, ref Error ErrorObj)
        {
            var ItemContextObj = FindItemContext(Context, SourceTeamMemberItem);
            if (ItemContextObj == null)
            {
                ErrorObj = new Error(ErrorCode.GenericFailure, $"No item context for team member {SourceTeamMemberItem?.ItemID}");
                return SourceTeamMemberItem;
            }
            ErrorObj = ProcessTeamMemberItem(Context, ItemContextObj, SourceTeamMemberItem);
            return SourceTeamMemberItem;
        }

        /// <summary>
        /// After a channel is read it is written through the converter to the destination, with
        /// its item state. A message is turned into its destination form, which is then extracted
        /// and written; a message the converter gives nothing for is dropped with an error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error ItemPostProcessing<T>(ExecutionContext<TResource, TResourceJob> Context, ref T Item, ProviderItemType ItemType) where T : ProviderItem
        {
            var ItemContextObj = FindItemContext(Context, Item);
            if (ItemContextObj == null)
            {
                return new Error(ErrorCode.GenericFailure, $"No item context for {ItemType} {Item?.ItemID}");
            }
            switch (ItemType)
            {
                case ProviderItemType.Channel:
                    return ProcessTeamChannelItem(Context, ItemContextObj, Item as TeamChannelItem);
                default:
                    try
                    {
                        var Converted = ProviderItemConveter.Convert(Item as TeamChannelMessagesItem, ItemContextObj.ConverterParam);
                        Item = Converted as T;
                        return Converted == null ? new Error(ErrorCode.ConversionFailure, $"The message {ItemContextObj.SourceID} has no destination form") : null;
                    }
                    catch (ConvertException ex)
                    {
                        Item = null;
                        return new Error(ErrorCode.ConversionFailure, ex);
                    }
            }
        }

        /// <summary>
        /// Creates the member's group on the destination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error CreateUserGroupProcessByPass(ExecutionContext<TResource, TResourceJob> Context, string GroupName, WellKnownPredefinedGroup GroupKind, ILog Logger)
        {
            try
            {
                Destination.WriteGroup(new GroupItem(Context.Destination.ResourceID, null) { ItemID = GroupName, ItemName = GroupName });
                return null;
            }
            catch (ProviderException ex)
            {
                new LogInformation() { FunctionName = nameof(CreateUserGroupProcessByPass), Message = $"{GroupKind} {GroupName} not created" }.WriteErrorLog(ex, Logger);
                return new Error(ErrorCode.ProviderError, ex);
            }
        }

        /// <summary>
        /// The source master setting of the item's workload, if it has one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ISourceMaster InitializeSourceMasterSetting(ref Error ErrorObj, ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj)
        {
            return ItemContextObj.ModuleWorkLoadOptions?.SourceMaster;
        }

        /// <summary>
        /// The address of a written member (its e-mail address, else its name) and whether it is a
        /// valid e-mail address.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckAddressProperties(ProviderItem DestinationItem, string DefaultAddress, out string Address, out bool IsValidAddress)
        {
            Address = (DestinationItem as TeamMemberItem)?.Properties?.OemEmailAddress ?? DestinationItem?.ItemName ?? DefaultAddress;
            IsValidAddress = !string.IsNullOrEmpty(Address) && Helper.ValidateEmailAddress(Address);
        }

        /// <summary>
        /// No destination of this tree keeps aliases of a user list, so the alias is refused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error UpdateUserListAlias(ExecutionContext<TResource, TResourceJob> Context, string AliasName, string Address, ILog Logger)
        {
            return new Error(ErrorCode.GenericFailure, $"{Context.Destination.ResourceType} keeps no user list alias {AliasName} for {Address}");
        }

        /// <summary>
        /// Waits until no other item holds the devices security group for this member group, then
        /// holds it; the item releases it by removing the key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LockDetails GetTeamAndGroupDevicesSecurityGroupLock(ExecutionContext<TResource, TResourceJob> Context, string SecurityGroupUniqueName, string MemberGroupUniqueName)
        {
            string Key = SecurityGroupUniqueName + "|" + MemberGroupUniqueName;
            while (!DevicesSecurityGroupLocks.TryAdd(Key, 0))
            {
                if (CancellationToken.IsCancellationRequested) return null;
                Thread.Sleep(500);
            }
            return new LockDetails() { lockDictionary = DevicesSecurityGroupLocks, key = Key };
        }

        /// <summary>
        /// Reads the channel message with the given ID from the source for its body.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LookupData GetMessageIdHavingEmailText(ExecutionContext<TResource, TResourceJob> Context, string ForestId, string TeamID, string ChannelID, string MessageID)
        {
            if (string.IsNullOrEmpty(MessageID)) return null;
            var Message = Context.Source.ReadTeamChannelMessage(new ProviderSelect(MessageID) { ParentIDPath = new[] { TeamID, ChannelID } });
            return Message == null ? null : new LookupData() { MessageID = Message.MessageID ?? MessageID, Body = Message.BodyContent };
        }

        private static string RemoveHtmlTags(string Html)
        {
            return Html == null ? null : Regex.Replace(Html, "<[^>]*>", string.Empty);
        }

        private static string ReplaceHtmlEntities(string Text)
        {
            return Text == null ? null : WebUtility.HtmlDecode(Text);
        }

        /// <summary>
        /// The text of the message's attachment files kept in the attachment folder, one after the
        /// other; files the reader cannot read as text are passed over.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTextContentFromMailItem(ExecutionContextForProcessTab ProcessTabContext, out Error ErrorObj, TeamChannelMessagesItem Message,
                                                  string AttachmentFolder, IDocumentReader Reader)
        {
            ErrorObj = null;
            var Text = new StringBuilder();
            try
            {
                if (Directory.Exists(AttachmentFolder))
                {
                    foreach (string FilePath in Directory.GetFiles(AttachmentFolder).OrderBy(FilePath => FilePath))
                    {
                        string FileText = Reader.ReadText(FilePath);
                        if (!string.IsNullOrEmpty(FileText))
                        {
                            Text.AppendLine(FileText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorObj = new Error(ErrorCode.GenericFailure, ex);
            }
            return Text.ToString();
        }

        /// <summary>
        /// The file beside the item's attachment folder that keeps its extracted text.
        /// </summary>
        private static string GetAttachmentBodyTextExtractedLocation(MasterProcessingOptions Options, string AttachmentFolder)
        {
            return Path.Combine(Path.GetDirectoryName(AttachmentFolder.TrimEnd(Path.DirectorySeparatorChar)), "ExtractedText.txt");
        }
    }
}
