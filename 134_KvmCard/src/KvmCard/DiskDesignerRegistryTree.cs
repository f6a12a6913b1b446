/*
 * Connects one source tree and one destination tree through a routing factory. JoinAspect builds a
 * serializer for the sub-host from the KVM card's device IO layout. It registers the source and
 * the destination with the first pane of the serializer's two pane collections, then registers all
 * of the serializer's domains with the factory's NetManager.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.GpiIO;

namespace KvmCard
{
    class DiskDesignerRegistryTree
    {
        private readonly AssistantStreamRegistryTree source;
        private readonly BuilderConverterRegistryTree destination;

        public DiskDesignerRegistryTree(AssistantStreamRegistryTree source, BuilderConverterRegistryTree destination)
        {
            this.source = source;
            this.destination = destination;
        }

        public BuilderConverterRegistryTree DetachBookmark
        {
            get
            {
                return this.destination;
            }
        }

        /// <summary>
        /// First() throws InvalidOperationException when either pane collection is empty, and in
        /// that case nothing is registered with NetManager.
        /// </summary>
        public void JoinAspect(ResourceFactoryRegistryTree factory, SubHost subHost)
        {
            TemplateSerializerRegistryTree templateSerializerRegistryTree = new TemplateSerializerRegistryTree(subHost, new EditorAttributeRegistryTree());
            GroupInfoRegistryTree groupInfo = factory.Services.LoadControl<GroupInfoRegistryTree>();
            groupInfo.Sources.LoadControl(this.source, templateSerializerRegistryTree.ProcessNetwork.First<PaneContextRegistryTree>().DeleteProcessAndTestStream);
            groupInfo.Dests.LoadControl(this.destination, templateSerializerRegistryTree.QuoteDisk.First<PaneContextRegistryTree>().DeleteProcessAndTestStream);
            factory.Services.LoadControl<NetManager>().Domains.Register(templateSerializerRegistryTree.DisposeTemplate.ToArray<Domain>());
        }
    }
}
