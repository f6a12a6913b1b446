using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Asks one client to check the data version of the loaded items meant for it (picked from
    /// InputData by the data selector for each item the client holds) before anything is cleared.
    /// </summary>
    internal class AssistantSetDriveConverter : ProxyClientItemsWorkElement
    {
        private readonly CommandOptionsDriveConverter dataSelector;

        public AssistantSetDriveConverter(WorkElement parent, string description, ProxyClient proxy, CommandOptionsDriveConverter selector)
            : base(parent, description, proxy)
        {
            dataSelector = selector;
        }

        protected override void DoTheWork()
        {
            var loadedData = InputData.OfType<BinaryProjectItemData>().ToList();
            var check = new ClientWorkElement(this, Proxy, new CheckDataVersionWorkRequest(Proxy.Details.TagName));
            foreach (ProjectItemStatusData item in GetItemsStatus())
            {
                check.InputData.AddRange(dataSelector.SelectStandardCommands(loadedData, item));
            }
            check.Run();
        }
    }
}
