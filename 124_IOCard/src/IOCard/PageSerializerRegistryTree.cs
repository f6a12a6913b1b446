/*
 * Pairs two Boolean parameters, SrcEnable and LockStatus, into a RensaviaInputPairSettings value
 * per input. JoinServerAndTestStream registers both parameters once on the loader and enables
 * them. It then builds one instance for each supplied PaneContextRegistryTree, passing that
 * element's position as the Int32. Each instance listens to ValueUpdated on both parameters and
 * forwards every change as a new settings object with just that field assigned. FindPackage
 * snapshots both values, while PublishResource writes only SrcEnabled.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
    internal class PageSerializerRegistryTree : ServerServiceRegistryTree<RensaviaInputPairSettings>
    { 
        /// <summary>
        /// Both getters index this map by enum key, so a missing key throws. The as-cast yields
        /// null if the stored parameter is not a Boolean one.
        /// </summary>
        private readonly Dictionary<NetworkCollectionRegistryTree, LineSiteRegistryTree> timerLengthAndcancelInitialized;
        private enum NetworkCollectionRegistryTree
        {
            SrcEnable,
            LockStatus
        }
        private PageSerializerRegistryTree(Int32 urlList, PaneContextRegistryTree cancelInitialized, Dictionary<NetworkCollectionRegistryTree, LineSiteRegistryTree> parentVersion) :
          base(urlList, cancelInitialized, parentVersion.Values.ToArray())
        {
            timerLengthAndcancelInitialized = parentVersion;
            // Subscribing needs the map stored just above, because the handlers are attached
            // through the getters that read it.
            FindClientAndTestStream();
        }
        internal DomainDesignerRegistryTree<Boolean> CopyCommandAndTestStream { get { return timerLengthAndcancelInitialized[NetworkCollectionRegistryTree.SrcEnable] as DomainDesignerRegistryTree<Boolean>; } }
        internal DomainDesignerRegistryTree<Boolean> SelectConnectionAndTestStream { get { return timerLengthAndcancelInitialized[NetworkCollectionRegistryTree.LockStatus] as DomainDesignerRegistryTree<Boolean>; } }
        public override RensaviaInputPairSettings FindPackage
        {
            get
            {
                // A disposed instance returns null instead of reading its parameters.
                if (Disposed)
                {
                    return null;
                }
                return new RensaviaInputPairSettings
                {
                    SrcEnabled = CopyCommandAndTestStream.FormattedValue,
                    LockStatus = SelectConnectionAndTestStream.FormattedValue
                };
            }
        }
        private void FindClientAndTestStream()
        {
            CopyCommandAndTestStream.ValueUpdated += ExtractDirectoryAndTestStream;
            SelectConnectionAndTestStream.ValueUpdated += DetachDomainAndTestStream;
        }
        public override Boolean PublishResource(RensaviaInputPairSettings urlList)
        {
            if (Disposed)
            {
                return false;
            }
            if (urlList == null)
            {
                return false;
            }
            // Only SrcEnabled is forwarded, and any LockStatus in the input is ignored. The method
            // returns true even when no field is set, and the RequestSet result is not checked.
            if (urlList.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
            {
                CopyCommandAndTestStream.RequestSet(urlList.SrcEnabled);
            }
            return true;
        }
        private static Dictionary<NetworkCollectionRegistryTree, DialogManagerRegistryTree>
        LoadMenuItemAndTestStream(AddinLoaderRegistryTree urlList)
        {
            Dictionary<NetworkCollectionRegistryTree, DialogManagerRegistryTree> d = new Dictionary<NetworkCollectionRegistryTree, DialogManagerRegistryTree>();
            // The two parameters are registered with different node types and opposite third and
            // fourth flags: (true, false) for SrcEnable and (false, true) for LockStatus.
            d.Add(NetworkCollectionRegistryTree.SrcEnable, urlList.RegisterMenuItemAndTestStream(NetworkCollectionRegistryTree.SrcEnable.ToString(),
              TreeNodeTypeRegistryTree.categoryEnabled, true, false));
            d.Add(NetworkCollectionRegistryTree.LockStatus, urlList.RegisterMenuItemAndTestStream(NetworkCollectionRegistryTree.LockStatus.ToString(),
              TreeNodeTypeRegistryTree.userDataInitialized, false, true));
            return d;
        }
        /// <summary>
        /// Carries the shared parameter map so its instance method can serve as the Select factory.
        /// Every instance is built from the same registered parameters through ConnectWindow with
        /// its own index.
        /// </summary>
        private sealed class BitmapSettingsRegistryTree
        {
            public Dictionary<NetworkCollectionRegistryTree, DialogManagerRegistryTree> urlList;
            public PageSerializerRegistryTree
            TestStream(PaneContextRegistryTree urlList, Int32 cancelInitialized)
            {
                return new PageSerializerRegistryTree(
                        cancelInitialized,
                        urlList,
                        ActivityInvokerRegistryTree.ConnectWindow<NetworkCollectionRegistryTree>(this.urlList, cancelInitialized));
            }
        }
        internal static PageSerializerRegistryTree[] JoinServerAndTestStream(AddinLoaderRegistryTree urlList, PaneContextRegistryTree[] cancelInitialized)
        {
            BitmapSettingsRegistryTree b = new BitmapSettingsRegistryTree();
            b.urlList = LoadMenuItemAndTestStream(urlList);
            urlList.EnableToolbarAndTestStream(b.urlList.Values);
            // This uses the Select overload that passes each element's position, so the third pane
            // gets index 2. ToArray creates all instances immediately.
            return cancelInitialized.Select(b.TestStream).ToArray();
        }
        private void ExtractDirectoryAndTestStream(Object urlList, PRIRORA.SolraLor.ParameterValueEventArgs<Boolean> cancelInitialized)
        {
            // Builds a settings object with only SrcEnabled assigned from the event value and
            // passes it on.
            RensaviaInputPairSettings mask = new RensaviaInputPairSettings();
            mask.SrcEnabled = cancelInitialized.Value;
            AddTreeNodeAndTestStream(mask);
        }
        private void DetachDomainAndTestStream(Object urlList, PRIRORA.SolraLor.ParameterValueEventArgs<Boolean> cancelInitialized)
        {
            // Same as the SrcEnable handler, but with only LockStatus assigned.
            RensaviaInputPairSettings mask = new RensaviaInputPairSettings();
            mask.LockStatus = cancelInitialized.Value;
            AddTreeNodeAndTestStream(mask);
        }
    }
}
