using System;
using System.Collections.Generic;

using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Read a version 5.x and later archive which has a directory for each client named by its tag
    /// </summary>
    internal class Version5ClientsLoader : ReadClientsDataWorkElement
    {
        public Version5ClientsLoader(WorkElement parent, string path, List<ProxyClient> clients, ProjectMetadata showMetadata) : base(parent, path, clients, showMetadata)
		{
        }

		protected override void DoTheWork()
        {
            ReadDataForClients();
        }

        protected override BinaryProjectItemData CreateItemData(String clientTagName, String dirName, String itemName)
        {
            return new LoadableBinaryItemData(clientTagName, dirName, itemName);
        }

        /// <summary>
        /// A version 5 directory is the client tag as it stands. A client whose tag has no
        /// directory reads as having no data.
        /// </summary>
        protected override String GetClientDataDirName(ProxyClientDetails details)
        {
            return details.TagName;
        }
    }
}
