/*
 * Presents one channel's parameters as a single AdcSettings view, built over a name holder and a
 * dictionary of parameter objects keyed by DomainInfoServerLayout. The constructor stores both and
 * wires a change handler on each; each handler forwards, through UnregisterActivity, an
 * AdcSettings carrying only the fields it reports. OrderToolbar reads all current values into one
 * snapshot, and BuildContext writes back only the fields marked as set. The static DisconnectImage
 * builds one instance per context, and all of them share the outputs and one
 * TeltanexCollectionServerLayout created from the same TextFileTokenServerLayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    public sealed class DatabaseAttributeServerLayout : MethodScopeServerLayout<AdcSettings>
    {
        /// <summary>
        /// Parameter objects keyed by kind; the typed properties below read from it with `as`, so a
        /// missing key throws KeyNotFoundException and an entry of another type comes back as null.
        /// </summary>
        private readonly Dictionary<DomainInfoServerLayout, GroupEventArgsServerLayout> managerDisposed;
        private ComponentTreeServerLayout lockLength;

        private DatabaseAttributeServerLayout(
            int nextPropStore,
            MenuContextServerLayout syncObjectCache,
            ComponentTreeServerLayout activeManager,
            Dictionary<DomainInfoServerLayout, GroupEventArgsServerLayout> wrapperDisposed)
            : base(nextPropStore,
                   syncObjectCache,
                   wrapperDisposed.Values.ToArray())
        {
            // Must be assigned before DisposeRegistry runs, since that method subscribes to this
            // object's idCache event.
            NameInMemory = activeManager;
            managerDisposed = wrapperDisposed;

            DisposeRegistry();
        }

        public ComponentTreeServerLayout NameInMemory
        {
            get { return lockLength; }
            private set { lockLength = value; }
        }

        public PathQueueServerLayout ExitDrive
        {
            get { return managerDisposed[DomainInfoServerLayout.Gain] as PathQueueServerLayout; }
        }

        public OutlineConverterServerLayout UncheckActivator
        {
            get { return managerDisposed[DomainInfoServerLayout.AchievedGain] as OutlineConverterServerLayout; }
        }

        public OutlineResolverServerLayout ExtractPath
        {
            get { return managerDisposed[DomainInfoServerLayout.GainOffset] as OutlineResolverServerLayout; }
        }

        /// <summary>
        /// The entry is cast to the derived DirectoryAttributeServerLayout, so an entry of any
        /// other resolver type yields null here.
        /// </summary>
        public OutlineResolverServerLayout NavigateProject
        {
            get { return managerDisposed[DomainInfoServerLayout.AchievedGainOffset] as DirectoryAttributeServerLayout; }
        }

        public XmlFileTypeServerLayout<bool> UnregisterStream
        {
            get { return managerDisposed[DomainInfoServerLayout.HighSensitivity] as XmlFileTypeServerLayout<bool>; }
        }

        public XmlFileTypeServerLayout<bool> SplitConfig
        {
            get { return managerDisposed[DomainInfoServerLayout.PhantomPower] as XmlFileTypeServerLayout<bool>; }
        }

        public XmlFileTypeServerLayout<bool> CloneServer
        {
            get { return managerDisposed[DomainInfoServerLayout.Attention] as XmlFileTypeServerLayout<bool>; }
        }

        public XmlFileTypeServerLayout<bool> SearchDisk
        {
            get { return managerDisposed[DomainInfoServerLayout.Pad] as XmlFileTypeServerLayout<bool>; }
        }

        public XmlFileTypeServerLayout<bool> RegisterCommand
        {
            get { return managerDisposed[DomainInfoServerLayout.HpfIn] as XmlFileTypeServerLayout<bool>; }
        }

        public XmlFileTypeServerLayout<bool> TestMenuItem
        {
            get { return managerDisposed[DomainInfoServerLayout.Limiter] as XmlFileTypeServerLayout<bool>; }
        }

        public override AdcSettings OrderToolbar
        {
            get
            {
                // After disposal the snapshot is null rather than an exception.
                if (Disposed)
                    return null;

                // Filter is read from the HpfIn entry; the achieved-gain and offset entries are
                // not part of the snapshot.
                AdcSettings result = new AdcSettings { Name = NameInMemory.SortXmlFile };
                {
                    result.PhantomPower = SplitConfig.FormattedValue;
                    result.Attention = CloneServer.FormattedValue;
                    result.Pad = SearchDisk.FormattedValue;
                    result.Filter = RegisterCommand.FormattedValue;
                    result.Limiter = TestMenuItem.FormattedValue;
                    result.HighSensitivity = UnregisterStream.FormattedValue;
                    result.Gain = ExitDrive.FormattedValue;
                }
                return result;
            }
        }

        /// <summary>
        /// Called once from the constructor, so events raised after construction are forwarded to
        /// listeners.
        /// </summary>
        private void DisposeRegistry()
        {
            NameInMemory.idCache += (ProcessLine);
            ExitDrive.ValueUpdated += (SelectImage);
            UnregisterStream.ValueUpdated += (CloseTextFile);
            SplitConfig.ValueUpdated += (JoinQueue);
            // Only the Attention flag has its propagation policy changed, and that happens before
            // its handler is attached.
            CloneServer.PropagationPolicy = PropagationPolicy.OutOfRange;
            CloneServer.ValueUpdated += (DetachConnection);
            SearchDisk.ValueUpdated += (DisableGroup);
            RegisterCommand.ValueUpdated += (DeleteServer);
            TestMenuItem.ValueUpdated += (PublishToolbox);

            Reduce();
        }

        /// <summary>
        /// Hands the same switch-to-number table (HighSensitivity to -15.1, Pad to -20.0) to both
        /// offset resolvers, then links the achieved-gain converter to the second of them with
        /// JoinForm.
        /// </summary>
        private void Reduce()
        {
            Dictionary<XmlFileTypeServerLayout<bool>, double> dictionary =
                new Dictionary<XmlFileTypeServerLayout<bool>, double>
                    {
                        { UnregisterStream, -15.1 },
                        { SearchDisk, -20.0 },
                    };

            ExtractPath.OpenVector(dictionary);
            NavigateProject.OpenVector(dictionary);
            UncheckActivator.JoinForm(NavigateProject);
        }

        /// <summary>
        /// Shared by the Gain, HighSensitivity and Pad handlers, so a change to any one of them
        /// reports the current values of all three together.
        /// </summary>
        private void EnablePackage()
        {
            AdcSettings event_arg = new AdcSettings
            {
                Gain = ExitDrive.FormattedValue,
                HighSensitivity = UnregisterStream.FormattedValue,
                Pad = SearchDisk.FormattedValue
            };

            UnregisterActivity(event_arg);
        }

        /// <summary>
        /// Returns false only when disposed or given null; results of the individual RequestSet
        /// calls are ignored, so true does not mean every field was accepted. For example, settings
        /// with only Pad set call SearchDisk.RequestSet and nothing else.
        /// </summary>
        public override bool BuildContext(AdcSettings nextPropStore)
        {
            if (Disposed) return false;
            if (null == nextPropStore) return false;

            if (nextPropStore.FieldIsSet(AdcSettings.Fields.Name))
            {
                NameInMemory.ExitContext(nextPropStore.Name);
            }
            if (nextPropStore.FieldIsSet(AdcSettings.Fields.PhantomPower))
            {
                SplitConfig.RequestSet(nextPropStore.PhantomPower);
            }
            if (nextPropStore.FieldIsSet(AdcSettings.Fields.Attention))
            {
                CloneServer.RequestSet(nextPropStore.Attention);
            }
            if (nextPropStore.FieldIsSet(AdcSettings.Fields.Pad))
            {
                SearchDisk.RequestSet(nextPropStore.Pad);
            }
            if (nextPropStore.FieldIsSet(AdcSettings.Fields.Filter))
            {
                RegisterCommand.RequestSet(nextPropStore.Filter);
            }
            if (nextPropStore.FieldIsSet(AdcSettings.Fields.Limiter))
            {
                TestMenuItem.RequestSet(nextPropStore.Limiter);
            }
            if (nextPropStore.FieldIsSet(AdcSettings.Fields.Gain))
            {
                ExitDrive.RequestSet(nextPropStore.Gain);
            }
            if (nextPropStore.FieldIsSet(AdcSettings.Fields.HighSensitivity))
            {
                UnregisterStream.RequestSet(nextPropStore.HighSensitivity);
            }
            return true;
        }

        /// <summary>
        /// base.Dispose sits in finally so it still runs if disposing the name holder or the
        /// parameter objects throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // A local copy lets the null check and the Dispose call act on the same
                    // reference.
                    var nameInMemory = NameInMemory;
                    if (null != nameInMemory)
                    {
                        nameInMemory.Dispose();
                        NameInMemory = null;
                    }
                    // Every parameter object in the dictionary, including the two offset resolvers
                    // created by DisconnectImage, is handed to EnablePane.
                    Utils.WindowServiceServerLayout.EnablePane(managerDisposed.Values);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region AudioChannelLayout Factory
        /// <summary>
        /// activeManager needs at least as many entries as syncObjectCache, otherwise the indexed
        /// read below throws IndexOutOfRangeException.
        /// </summary>
        internal static DatabaseAttributeServerLayout[] DisconnectImage(
            TextFileTokenServerLayout nextPropStore,
            MenuContextServerLayout[] syncObjectCache,
            ComponentTreeServerLayout[] activeManager)
        {
            #region Local context
            var firstName = nextPropStore;
            var filterInitialized = activeManager;
            // Each context gets an input whose index is the context's position, cast to ushort.
            var nextPropStoreInputs = syncObjectCache.Select(
                (context, index) => new XmlFileOptionsServerLayout(firstName, (ushort)index)).ToArray();
            var syncObjectCacheOutputs = ActivatorTreeServerLayout.GenerateDockingPane(firstName);
            // Inputs and outputs are registered with the token together, before any channel object
            // exists.
            firstName.ToggleGroup(Utils.DeploymentTableServerLayout.EnablePane(
                new IEnumerable<DirectoryCollectionServerLayout>[] { nextPropStoreInputs, syncObjectCacheOutputs.Values }));
            // A single collection is shared by the GainOffset and AchievedGainOffset resolvers of
            // every channel.
            var teltanexCollection = new TeltanexCollectionServerLayout(firstName);
            // Builds a channel's dictionary from its slice of the outputs, the input's three
            // converters and two new offset resolvers; Add throws ArgumentException if the output
            // slice already holds any of those keys.
            Func<int, Dictionary<DomainInfoServerLayout, GroupEventArgsServerLayout>> wrapperDisposed =
                (index) =>
                {
                    var eventInfoArg = EditorAttributeServerLayout.EnablePane(syncObjectCacheOutputs, index);
                    foreach (var output in nextPropStoreInputs[index].ToggleOutline)
                    {
                        eventInfoArg.Add(output.Key, output.Value);
                    }
                    eventInfoArg.Add(
                        DomainInfoServerLayout.GainOffset,
                        new TextFileTypeServerLayout(teltanexCollection));
                    eventInfoArg.Add(
                        DomainInfoServerLayout.AchievedGainOffset,
                        new DirectoryAttributeServerLayout(teltanexCollection));
                    return eventInfoArg;
                };
            #endregion
            // ToArray forces every channel to be constructed, and its handlers wired, before this
            // method returns.
            return syncObjectCache.Select(
                (context, index) =>
                    {
                        var arg = new
                            DatabaseAttributeServerLayout(
                                index,
                                context,
                                filterInitialized[index],
                                wrapperDisposed(index));
                        return arg;
                    }).ToArray();
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Each callback below either forwards one changed field alone or defers to EnablePackage;
        /// the event argument is read only in the single-field cases.
        /// </summary>
        private void ProcessLine(
            object nextPropStore,
            ParameterValueEventArgs<string> syncObjectCache)
        {
            UnregisterActivity(
                new AdcSettings{ Name = syncObjectCache.Value });
        }

        private void SelectImage(
            object nextPropStore,
            ParameterValueEventArgs<double> syncObjectCache)
        {
            EnablePackage();
        }

        private void CloseTextFile(
            object nextPropStore,
            ParameterValueEventArgs<bool> syncObjectCache)
        {
            EnablePackage();
        }

        private void JoinQueue(
            object nextPropStore,
            ParameterValueEventArgs<bool> syncObjectCache)
        {
            UnregisterActivity(
                new AdcSettings{ PhantomPower = syncObjectCache.Value });
        }

        private void DetachConnection(
            object nextPropStore,
            ParameterValueEventArgs<bool> syncObjectCache)
        {
            UnregisterActivity(
                new AdcSettings{ Attention = syncObjectCache.Value });
        }

        private void DisableGroup(
            object nextPropStore,
            ParameterValueEventArgs<bool> syncObjectCache)
        {
            EnablePackage();
        }

        private void DeleteServer(
            object nextPropStore,
            ParameterValueEventArgs<bool> syncObjectCache)
        {
            UnregisterActivity(
                new AdcSettings{ Filter = syncObjectCache.Value });
        }

        private void PublishToolbox(
            object nextPropStore,
            ParameterValueEventArgs<bool> syncObjectCache)
        {
            UnregisterActivity(
                new AdcSettings{ Limiter = syncObjectCache.Value });
        }
        #endregion
    }
}
