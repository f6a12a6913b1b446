using System.Collections.Generic;
using PRIRORA.ProjectLib;


namespace Project
{
    /// <summary>
    /// Current-format shows, where each client's folder is named by its tag name.
    /// </summary>
    internal class XmlFileTableConditionSet : PackageOptionsConditionSet
    {
        public XmlFileTableConditionSet(WorkElement parent, string description, 
            List<ProxyClient> proxyClients,
            ProjectMetadata metadata)
            : base(parent, description, proxyClients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            EditAssembly();
        }

        protected override BinaryProjectItemData ExtractTemplate(string itemName, 
            string itemFileName, string clientTagName)
        {
            return new LoadableBinaryItemData(itemName, itemFileName, clientTagName);
        }

        protected override string ExtractDockingPane(ProxyClientDetails details)
        {
            return details.TagName;
        }
    }
}
