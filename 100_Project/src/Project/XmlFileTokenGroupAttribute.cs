/*
 * Loads project data whose metadata major version is 5, the only version above 4 that the metadata
 * check allows. DoTheWork runs only the base UnregisterProcess. Items are created as
 * LoadableBinaryItemData, and each client's directory is named by its TagName.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class XmlFileTokenGroupAttribute : ViewDictionaryGroupAttribute
    {
        public XmlFileTokenGroupAttribute(WorkElement parent, string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata) : base(parent, dataPath, proxyClients, metadata)
        {
        }

        protected override void DoTheWork()
        {
            UnregisterProcess();
        }

        protected override BinaryProjectItemData LoadDeployment(string clientTagName, string itemName, string itemFileName)
        {
            return new LoadableBinaryItemData(clientTagName, itemName, itemFileName);
        }

        protected override string ToggleAction(ProxyClientDetails details)
        {
            return details.TagName;
        }
    }
}
