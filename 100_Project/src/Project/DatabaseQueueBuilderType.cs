/*
 * Checks, for one client, the data version of each non-XML item before a load. DoTheWork gets the
 * client's item statuses through the inherited ClosePartition and asks the converter for the
 * matching binary item among this element's input data. For each match it queues a copy that holds
 * only the extracted data header and carries the client's TagName. All copies go onto a single
 * CheckDataVersionWorkRequest element, which then runs once with every queued item.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using System.Collections.Generic;
    using System.Linq;

    internal class DatabaseQueueBuilderType : PageScopeBuilderType
    {
        private readonly ClientWorkElement checkDataVersionWork;
        private readonly ConditionTypeBuilderType dataConverter;

        public DatabaseQueueBuilderType(WorkElement parent, string name, ProxyClient proxyClient, ConditionTypeBuilderType converter) : base(parent, name, proxyClient)
        {
            this.checkDataVersionWork = new ClientWorkElement(this, "Check data version for " + proxyClient.Details.TagName, proxyClient, new CheckDataVersionWorkRequest(proxyClient.Details.TagName));
            this.dataConverter = converter;
        }

        protected override void DoTheWork()
        {
            List<ProjectItemStatusData> items = base.ClosePartition();
            foreach (ProjectItemStatusData item in items.Where<ProjectItemStatusData>(DatabaseQueueBuilderType.IsNotXmlItem))
            {
                BinaryProjectItemData data = this.dataConverter.AllocateTemplate(base.InputData.OfType<BinaryProjectItemData>(), item).FirstOrDefault<BinaryProjectItemData>();
                // Items for which the converter yields no binary data are skipped, so the check
                // element still runs even if no items were queued.
                if (data != null)
                {
                    this.checkDataVersionWork.InputData.Add(new BinaryProjectItemData { 
                        ClientTagName = this.checkDataVersionWork.Proxy.Details.TagName, 
                        Data = ClientDataHeader.ExtractDataheader(data.Data), 
                        ItemName = data.ItemName, 
                        ItemFileName = data.ItemFileName 
                    });
                }
            }
            this.checkDataVersionWork.Run();
        }

        private static bool IsNotXmlItem(ProjectItemStatusData item)
        {
            return (item.ItemType != ProjectItemType.XML);
        }
    }
}
