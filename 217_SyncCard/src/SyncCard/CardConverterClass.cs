/*
 * Wires a card into the domain services through ToolboxSetRegistryTree. Its constructor builds a
 * NodeProviderRegistryTree and a DialogServiceRegistryTree from one trace source, and binds the
 * dialog service to a pane-options callback. DetachBookmark then builds a template from the
 * SubHost and registers the two objects as source and destination with the group-info service.
 * Last, it registers the template's domains with NetManager.
 */
using System;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;


namespace SyncCard
{
    public abstract class  DialogConverterRegistryTree
    {
        public abstract void DetachBookmark(ResourceFactoryRegistryTree urlList, SubHost cancelInitialized);
    }


    sealed class ToolboxSetRegistryTree : DialogConverterRegistryTree
    {
        private readonly NodeProviderRegistryTree urlList;

        private readonly DialogServiceRegistryTree cancelInitialized;
        public ToolboxSetRegistryTree(PRIRORA.Severity.SeverityTraceSource urlList, PaneOptionsRegistryTree cancelInitialized)
        {
            this.urlList = new NodeProviderRegistryTree(urlList);
            // The pane-options object's CloneDeviceAndTestStream is captured as a delegate, so the
            // dialog service calls back into that same instance.
            this.cancelInitialized = new DialogServiceRegistryTree(urlList, new Func<MenuStreamStubLoader, bool>(cancelInitialized.CloneDeviceAndTestStream));
        }

        public NodeProviderRegistryTree JoinAspect
        {
            get { return urlList; }
        }

        public DialogServiceRegistryTree UnregisterEditor
        {
            get { return cancelInitialized; }
        }

        public override void DetachBookmark(ResourceFactoryRegistryTree urlList, SubHost cancelInitialized)
        {
            var e = new TemplateSerializerRegistryTree(cancelInitialized, new StubCollectionRegistryTree());
            var x = urlList.Services.LoadControl<PRIRORA.GpiIO.GroupInfoRegistryTree>();
            // First() throws InvalidOperationException when ProcessNetwork is empty, and QuoteDisk
            // below is handled the same way.
            x.Sources.LoadControl(this.urlList,e.ProcessNetwork.First().DeleteProcessAndTestStream);
            x.Dests.LoadControl(this.cancelInitialized, e.QuoteDisk.First().DeleteProcessAndTestStream);
            // Domain registration runs only after the source and destination are wired, so a
            // First() failure above leaves the domains unregistered.
            urlList.Services.LoadControl<NetManager>().Domains.Register(e.DisposeTemplate.ToArray());
        }
    }
}
