/*
 * Asks the client for the status of all its project items and adds one ProjectItemStatusData per
 * returned item to OutputData, stamped with this request's proxy tag name.
 */
using ProtoBuf;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    [ProtoContract]
    [DataContract]
    public class GetItemsStatusWorkRequest : ClientWorkRequest
    {
        [ProtoMember(1)]
        [DataMember]
        private readonly ItemsGetMode m_mergeMode;

        public GetItemsStatusWorkRequest(string proxyTagName, ItemsGetMode mode)
            : base(proxyTagName)
        {
            Description = $"Get save status of all items for {proxyTagName} ({mode} mode)";
            m_mergeMode = mode;
        }

        // ReSharper disable once UnusedMember.Local
        private GetItemsStatusWorkRequest()
        {
            // For protobuf-net
        }

        protected override void DoTheClientWork(IProjectClient client)
        {
            // Only ItemsGetMode.MergeRequests passes true; every other mode passes false.
            client.GetAllProjectItemsStatus(
                m_mergeMode == ItemsGetMode.MergeRequests).ToList().ForEach(AddItemStatus);
        }

        private void AddItemStatus(ItemStatusData item)
        {
            // The tag must be set on the client's item before ClientTagName is read on the next
            // line.
            item.SetClientTagName(ProxyClientTagName);
            OutputData.Add(new ProjectItemStatusData(item.ClientTagName,
                                                     item.ItemName,
                                                     item.ItemType,
                                                     item.ModStatus));
        }
    }
}
