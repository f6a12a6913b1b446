/*
 * Loads project data of major versions 2 to 4. After the base DeleteNode step it deletes each load
 * client's old-style directory under DataPath. Clients map to directory names made of their type
 * and network index, with local clients always using index 0.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ConditionSerializerOutlineAttribute : PaneFactoryOutlineAttribute
    {
        public ConditionSerializerOutlineAttribute( WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata metadata ) 
            : base( parent, dataPath, clients, metadata )
        {
        }

        protected override void DoTheWork()
        {
            DeleteNode();
            DeleteLegacyDirectoryNames();
        }

        protected override BinaryProjectItemData ShowTreeNode( string clientTagName, string itemName, string itemFileName )
        {
            return new LoadableBinaryItemData( clientTagName, itemName, itemFileName );
        }

        protected override string CleanNode( ProxyClientDetails details )
        {
            // For example, a remote client at index 3 maps to its type followed by 3, and any
            // local client maps to its type followed by 0.
            uint networkIndex = details.IsLocal ? 0 : details.NetworkIndex;
            return $"{details.Type}{networkIndex}";
        }

        private void DeleteLegacyDirectoryNames()
        {
            // Any exception is logged and swallowed, so a failed delete does not fail the load;
            // directories for clients after the failing one are left in place.
            try
            {
                foreach (ProxyClient client in ProxyClients)
                {
                    string deviceType = CleanNode(client.Details);

                    string fullDirPath = Path.Combine(DataPath, deviceType);

                    if (Directory.Exists(fullDirPath))
                    {
                        lastLog.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", new object[] { fullDirPath });
                        // Recursive delete removes the directory with all its files and
                        // subdirectories.
                        Directory.Delete(fullDirPath, true);
                    }
                }
            }
            catch (System.Exception e)
            {
                lastLog.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", new object[] { e });
            }
        }

        private bool IsClientDirectoryName(string directoryName)
        {
            return ProxyClients.Any(c => CleanNode(c.Details).Equals(directoryName));
        }
    }
}
