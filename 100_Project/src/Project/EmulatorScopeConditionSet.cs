using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Sends only the data header of each selected item to the client so it can check the data
    /// version before a full load.
    /// </summary>
    internal class EmulatorScopeConditionSet : FileSerializerConditionSet
    {
        private readonly ClientWorkElement checkVersionWork;
        private readonly OptionsListConditionSet itemSelector;

        public EmulatorScopeConditionSet(WorkElement parent, string description,
                                      ProxyClient proxy,
                                      OptionsListConditionSet selector)
            : base(parent, description, proxy)
        {
            this.checkVersionWork = new ClientWorkElement(this, proxy,
                                                     new CheckDataVersionWorkRequest(
                                                                                     proxy.Details.TagName));
            itemSelector = selector;
        }

        protected override void DoTheWork()
        {
            // Script items are skipped and never version-checked.
            foreach (var statusItem in
                OrderSelection().Where(d => d.ItemType != ProjectItemType.Script))
            {
                var item =
                    itemSelector.DeleteStore(InputData.OfType<BinaryProjectItemData>(), statusItem)
                                .FirstOrDefault();
                // Status entries with no stored item are skipped without error.
                if (item != null)
                {
                    this.checkVersionWork.InputData.Add(new BinaryProjectItemData
                                                       {
                                                           ClientTagName = this.checkVersionWork.Proxy.Details.TagName,
                                                           Data = ClientDataHeader.ExtractDataheader(item.Data),
                                                           ItemName = item.ItemName,
                                                           ItemFileName = item.ItemFileName
                                                       });
                }
            }
            // One request carries every header; it runs even when no item matched.
            this.checkVersionWork.Run();
        }
    }
}
