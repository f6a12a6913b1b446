/*
 * Loader for project data at major version 5 or higher. It runs only the base DeleteNode step and
 * creates plain loadable items. It maps each client to a directory named by its tag name, where
 * the older loaders use the type and an index.
 */
using System.Collections.Generic;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal class StreamSerializerOutlineAttribute : PaneFactoryOutlineAttribute
    {
        public StreamSerializerOutlineAttribute( WorkElement parent, string dataPath, List<ProxyClient> clients, ProjectMetadata metadata ) 
            : base( parent, dataPath, clients, metadata )
        {
        }

        protected override void DoTheWork()
        {
            DeleteNode();
        }

        protected override BinaryProjectItemData ShowTreeNode( string clientTagName, string itemName, string itemFileName )
        {
            return new LoadableBinaryItemData( clientTagName, itemName, itemFileName );
        }

        protected override string CleanNode( ProxyClientDetails details )
        {
            return details.TagName;
        }
    }
}
