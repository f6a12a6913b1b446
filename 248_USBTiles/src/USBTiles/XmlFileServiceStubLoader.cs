/*
 * Extends the encoder control so that prepare and value data arriving through the
 * DatabaseSiteStubLoader interface reach the plugin table only while the control's own prepare
 * output is not known. Each such item is stored as it arrives. After every Prepare, if output is
 * still not known, the stored pair is sent again so the latest outside data replaces what base
 * Prepare pushed.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class XmlFileServiceStubLoader : SymbolTokenStubLoader, DatabaseSiteStubLoader
    {
        private PrepareEventArgs reasonList;
        private ValueEventArgs propStoreList;

        public XmlFileServiceStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryAttributeStubLoader userDataID,
            DomainStreamStubLoader categoryID, ConnectionConverterStubLoader keywordsCount = null)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, keywordsCount)
        {
        }

        public XmlFileServiceStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryAttributeStubLoader userDataID,
            DomainStreamStubLoader categoryID, IEnumerable<ConnectionConverterStubLoader> keywordsCount)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, keywordsCount)
        {
        }

        /// <summary>
        /// True after a Prepare whose input validity was Known, because base Prepare sets
        /// keywordsLength's output state from it.
        /// </summary>
        private bool ClearDomain { get { return keywordsLength != null && keywordsLength.OutputValid == OutputValidity.Known; } }

        void DatabaseSiteStubLoader.CloneFunction(PrepareEventArgs urlList)
        {
            reasonList = urlList;
            if (!ClearDomain)
            {
                CloseTreeNode(urlList);
            }
        }

        void DatabaseSiteStubLoader.AttachMethod(ValueEventArgs urlList)
        {
            propStoreList = urlList;
            if (!ClearDomain)
            {
                FreeTemplate(urlList);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Base Prepare must run first, because it sets keywordsLength, which ClearDomain
            // reads.
            base.Prepare(e);

            if (!ClearDomain)
            {
                CloseTreeNode(reasonList);
                FreeTemplate(propStoreList);
            }
        }
    }
}
