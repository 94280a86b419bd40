/*
 * Converts Teams channels and channel messages from the source provider's shape and writes them to
 * the destination, recording each outcome on the workload item. Each method runs two guarded
 * stages in order: a conversion stage, whose ConvertException ends the call with a Conversion
 * error, and then a write stage, whose ProviderException ends it with a WriteFailed error. On
 * success the written item is stored on the item context, where later steps such as replies or
 * child workloads can read its destination ID. Exceptions of other types are not caught here and
 * reach the caller.
 */
using System;
using System.Text;
using System.Threading;

using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.DataProvider.Model;

namespace PrinoVex.Web.ExecutionHandler
{
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        private Error ProcessTeamChannelItem(TeamChannelItem SourceTeamChannelItem, ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context)
        {
            var ResultErrorObj = new Error();
            TeamChannelItem ChannelItem = null;
            try
            {
                ChannelItem = ProviderItemConveter.Convert(SourceTeamChannelItem, ItemContextObj.ConverterParam);
                Context.ResourceContext.LogWarningInfo(ChannelItem, SourceTeamChannelItem.ItemID, "Channel Convert", HandlerLogger);
            }
            catch (ConvertException ex)
            {
                ResultErrorObj = new Error(ErrorCode.Conversion, ex);
                // Conversion failures pass true as the second argument, while write failures below
                // pass false, and a successful write passes false with a null error.
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);

                Context.ResourceContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = "ProcessTeamChannelItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.TeamChannel.ToString(),
                        Message = "Team Channel Conversion failed "
                    }, ex, HandlerLogger);
                return ResultErrorObj;
            }
            try
            {
                // A ParentItemID already set by the converter is kept. Only a missing one falls
                // back to the enclosing folder's destination ID, and it stays null when there is
                // no folder.
                if (ChannelItem.ParentItemID == null)
                    ChannelItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                var written = Context.Destination.WriteTeamChannel(ChannelItem);
                // DestinationItem is assigned only after the write returns, so a throwing write
                // leaves the context's earlier value in place.
                ItemContextObj.DestinationItem = written;
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);
                // Passes both the source channel and the written channel, keyed by the resource's
                // source email ID, so dependent workloads can pick up the new destination ID. Only
                // channels take this step; messages do not.
                UpdateChildResourceWorkloadDestinationID(
                     Context.ResourceContext.Resource.SourceEmailID, SourceTeamChannelItem, written,
                     ItemContextObj.ModuleWorkLoadOptions);

                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceTeamChannelItem.ItemID, "Team Channel Write", HandlerLogger);
            }
            catch (ProviderException ex)
            {
                ResultErrorObj = new Error(ErrorCode.WriteFailed, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);

                Context.ResourceContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = "ProcessTeamChannelItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.TeamChannel.ToString(),
                        Message = "Channel write failed "
                    }, ex, HandlerLogger);
                return ResultErrorObj;
            }

            // Reached only when both stages succeed, returning the Error constructed at the start,
            // so callers always receive a non-null result.
            return ResultErrorObj; 
        }
        /// <summary>
        /// ParentMessageItem is read only when the converted message is a reply; top-level messages
        /// ignore it.
        /// </summary>
        private Error ProcessTeamChannelMessageItem(TeamChannelMessagesItem SourceTeamChannelMessageItem, ItemContext ItemContextObj ,ExecutionContext<TResource, TResourceJob> Context, ProcessedItem ParentMessageItem = null)
        {
            var ResultErrorObj = new Error();
            TeamChannelMessagesItem ChannelItem = null ;
            try
            {
                ChannelItem = ProviderItemConveter.Convert(SourceTeamChannelMessageItem,ItemContextObj.ConverterParam);
                Context.ResourceContext.LogWarningInfo(ChannelItem , SourceTeamChannelMessageItem.ItemID , "Channel Message Convert" , HandlerLogger);
            }
            catch(ConvertException ex)
            {
                ResultErrorObj = new Error(ErrorCode.Conversion , ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj , true , ResultErrorObj);

                Context.ResourceContext.LogError(
                    new LogInformation() {
                        FunctionName = nameof(ProcessTeamChannelMessageItem) , 
                        ItemID = ItemContextObj.SourceItem?.ItemID ,
                        WorkLoadType = WorkLoadType.TeamChannelMessage.ToString(),
                        Message = "Team Channel Message Conversion failed "
                    } , ex , HandlerLogger);
                return ResultErrorObj;
            }
            try
            {
                // A reply is always re-parented to its parent message's destination ID, overriding
                // whatever the converter set. For example, a reply whose parent was written with
                // destination ID D goes under D. If no parent was passed, ParentItemID becomes
                // null here and the folder fallback below applies instead.
                if (ChannelItem.IsReplyMessage)
                {
                    ChannelItem.ParentItemID = ParentMessageItem?.DestinationID;
                }

                if (ChannelItem.ParentItemID == null)
                {
                    ChannelItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                }
                    

                var written = Context.Destination.WriteTeamChannelMessage(ChannelItem);
                // As with channels, the context records the written message only after the write
                // returns.
                ItemContextObj.DestinationItem = written;
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);

                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceTeamChannelMessageItem.ItemID, "Team Channel Message Write", HandlerLogger);
            }
            catch (ProviderException ex)
            {
                ResultErrorObj = new Error(ErrorCode.WriteFailed, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);

                Context.ResourceContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(ProcessTeamChannelMessageItem),
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = WorkLoadType.TeamChannelMessage.ToString(),
                        Message = "Channel message write failed "
                    }, ex, HandlerLogger);
                return ResultErrorObj;
            }          
            // Same success path as for channels: the initial Error is returned unchanged.
            return ResultErrorObj;
        }
    }
}
