/*
 * Exposes one output pair on a card as a settings object with three fields: SrcEnabled, Clock and
 * RateSelection. DisconnectImage creates the card's three memory entries (two bool entries through
 * TestDrive and one Rate entry through ConnectPlugin) and passes them to ToggleGroup. It then
 * builds one instance per context, using the context's position as the index. Each instance reads
 * its parameters from a dictionary keyed by field. It subscribes to every parameter's ValueUpdated
 * and republishes each change through UnregisterActivity as a settings object holding only that
 * field. Clock is kept as a bool parameter and converted with ConditionManagerServerLayout in both
 * directions. Reads, writes and disposal are traced through a shared trace source.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal class StubLayoutServerLayout : MethodScopeServerLayout<RensaviaOutputPairSettings>
    {
        /// <summary>
        /// One trace source shared by every instance of this class.
        /// </summary>
        private static readonly SeverityTraceSource firstName = new SeverityTraceSource("IOCard.RensaviaOutputPair", true);
        private readonly Dictionary<StreamQueueServerLayout, GroupEventArgsServerLayout> managerDisposed;
        /// <summary>
        /// Created in the constructor and released in Dispose.
        /// </summary>
        private SelectionConverterServerLayout sessionInstance;

        private StubLayoutServerLayout(int nextPropStore, MenuContextServerLayout syncObjectCache, Dictionary<StreamQueueServerLayout, GroupEventArgsServerLayout> activeManager) : base(nextPropStore, syncObjectCache, activeManager.Values.ToArray<GroupEventArgsServerLayout>())
        {
            // Stored before DisposeRegistry, because subscribing reads the parameters through this
            // dictionary.
            this.managerDisposed = activeManager;
            this.DisposeRegistry();
            // Created last, so it receives an instance whose parameters and subscriptions already
            // exist.
            this.sessionInstance = new SelectionConverterServerLayout(this);
        }

        internal XmlFileTypeServerLayout<bool> ProcessTeltanex
        {
            get
            {
                // The indexer throws on a missing key; the as cast yields null if the stored
                // parameter has another type.
                return this.managerDisposed[StreamQueueServerLayout.SrcEnable] as XmlFileTypeServerLayout<bool>;
            }
        }

        internal XmlFileTypeServerLayout<bool> ClosePackage
        {
            get
            {
                return this.managerDisposed[StreamQueueServerLayout.ClockSelect] as XmlFileTypeServerLayout<bool>;
            }
        }

        internal XmlFileTypeServerLayout<RensaviaOutputPairSettings.Rate> FormatDockingPane
        {
            get
            {
                // The rate parameter has the settings' own Rate enum type, unlike the two bool
                // parameters.
                return this.managerDisposed[StreamQueueServerLayout.RateSelect] as XmlFileTypeServerLayout<RensaviaOutputPairSettings.Rate>;
            }
        }

        public override RensaviaOutputPairSettings OrderToolbar
        {
            get
            {
                // Once disposed, this returns null and skips the trace.
                if (base.Disposed)
                {
                    return null;
                }
                RensaviaOutputPairSettings settings;
                // Clock is derived from the stored bool with EnablePane; BuildContext uses
                // LoadPage for the reverse direction.
                settings = new RensaviaOutputPairSettings
                {
                    SrcEnabled = this.ProcessTeltanex.FormattedValue,
                    Clock = ConditionManagerServerLayout.EnablePane(this.ClosePackage.FormattedValue),
                    RateSelection = this.FormatDockingPane.FormattedValue
                };
                // Formatting this trace calls ToString on this instance, which reads all three
                // parameters again.
                firstName.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", new object[] { this, settings });
                return settings;
            }
        }

        private void DisposeRegistry()
        {
            this.ProcessTeltanex.ValueUpdated += new EventHandler<ParameterValueEventArgs<bool>>(this.LoadVector);
            this.ClosePackage.ValueUpdated += new EventHandler<ParameterValueEventArgs<bool>>(this.QuoteContext);
            this.FormatDockingPane.ValueUpdated += new EventHandler<ParameterValueEventArgs<RensaviaOutputPairSettings.Rate>>(this.RegisterNetwork);
        }

        public override bool BuildContext(RensaviaOutputPairSettings nextPropStore)
        {
            // The Start and Stop traces bracket every call, including the early false returns,
            // because Stop runs in finally.
            firstName.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", new object[] { this, nextPropStore });
            try
            {
                if (base.Disposed)
                {
                    return false;
                }
                if (nextPropStore == null)
                {
                    return false;
                }
                // Each field is written only if it is marked as set, in the order SrcEnabled,
                // Clock, RateSelection. A settings object with no field set writes nothing but
                // still returns true.
                if (nextPropStore.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                {
                    this.ProcessTeltanex.RequestSet(nextPropStore.SrcEnabled);
                }
                if (nextPropStore.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                {
                    // Converts the Clock value back to the bool stored in memory.
                    this.ClosePackage.RequestSet(ConditionManagerServerLayout.LoadPage(nextPropStore.Clock));
                }
                if (nextPropStore.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                {
                    this.FormatDockingPane.RequestSet(nextPropStore.RateSelection);
                }
                return true;
            }
            finally
            {
                firstName.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", new object[] { this, nextPropStore });
            }
        }

        public override string ToString()
        {
            // Reports the raw parameter values, so the clock appears as its stored bool rather
            // than as a Clock value.
            return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", new object[] { this.IndexOnCard, this.ProcessTeltanex.FormattedValue, this.ClosePackage.FormattedValue, this.FormatDockingPane.FormattedValue });
        }

        private static Dictionary<StreamQueueServerLayout, DirectoryCollectionServerLayout> ProcessView(TextFileTokenServerLayout nextPropStore)
        {
            Dictionary<StreamQueueServerLayout, DirectoryCollectionServerLayout> memoryManagers = new Dictionary<StreamQueueServerLayout, DirectoryCollectionServerLayout>();
            // Both bool entries go through TestDrive with different toolbox values and flags.
            memoryManagers.Add(StreamQueueServerLayout.SrcEnable, nextPropStore.TestDrive(StreamQueueServerLayout.SrcEnable.ToString(), ToolboxServerLayout.lastUri, true, false));
            memoryManagers.Add(StreamQueueServerLayout.ClockSelect, nextPropStore.TestDrive(StreamQueueServerLayout.ClockSelect.ToString(), ToolboxServerLayout.idHandle, false, false));
            // The rate entry is created through ConnectPlugin, with the enum's default value as
            // its last argument.
            memoryManagers.Add(StreamQueueServerLayout.RateSelect, nextPropStore.ConnectPlugin<RensaviaOutputPairSettings.Rate>(StreamQueueServerLayout.RateSelect.ToString(), ToolboxServerLayout.line, default(RensaviaOutputPairSettings.Rate)));
            return memoryManagers;
        }

        internal static StubLayoutServerLayout[] DisconnectImage(TextFileTokenServerLayout nextPropStore, MenuContextServerLayout[] syncObjectCache)
        {
            MemoryManagerServerLayout factory = new MemoryManagerServerLayout();
            factory.nextPropStore = ProcessView(nextPropStore);
            // ToggleGroup receives all three memory entries before any pair is built.
            nextPropStore.ToggleGroup(factory.nextPropStore.Values);
            // The indexed Select gives each context its position, so the first context becomes
            // pair 0.
            return syncObjectCache.Select<MenuContextServerLayout, StubLayoutServerLayout>(new Func<MenuContextServerLayout, int, StubLayoutServerLayout>(factory.LoadPage)).ToArray<StubLayoutServerLayout>();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Copying to a local, disposing it and clearing the field means a second
                    // Dispose call finds null and skips this step.
                    SelectionConverterServerLayout serializerServerLayout = this.sessionInstance;
                    if (serializerServerLayout != null)
                    {
                        serializerServerLayout.Dispose();
                        this.sessionInstance = null;
                    }
                }
            }
            finally
            {
                // Base disposal runs even if disposing the converter throws.
                base.Dispose(disposing);
            }
        }

        private void LoadVector(object nextPropStore, ParameterValueEventArgs<bool> syncObjectCache)
        {
            this.UnregisterActivity(new RensaviaOutputPairSettings { SrcEnabled = syncObjectCache.Value });
        }

        private void QuoteContext(object nextPropStore, ParameterValueEventArgs<bool> syncObjectCache)
        {
            // The bool from memory is converted to a Clock value before being republished.
            this.UnregisterActivity(new RensaviaOutputPairSettings { Clock = ConditionManagerServerLayout.EnablePane(syncObjectCache.Value) });
        }

        private void RegisterNetwork(object nextPropStore, ParameterValueEventArgs<RensaviaOutputPairSettings.Rate> syncObjectCache)
        {
            this.UnregisterActivity(new RensaviaOutputPairSettings { RateSelection = syncObjectCache.Value });
        }

        /// <summary>
        /// Holds the card's memory entries so that LoadPage can be passed as an indexed Select
        /// delegate.
        /// </summary>
        private sealed class MemoryManagerServerLayout
        {
            public Dictionary<StubLayoutServerLayout.StreamQueueServerLayout, DirectoryCollectionServerLayout> nextPropStore;

            public StubLayoutServerLayout LoadPage(MenuContextServerLayout nextPropStore, int syncObjectCache)
            {
                return new StubLayoutServerLayout(syncObjectCache, nextPropStore, EditorAttributeServerLayout.EnablePane<StubLayoutServerLayout.StreamQueueServerLayout>(this.nextPropStore, syncObjectCache));
            }
        }

        /// <summary>
        /// Keys of the per-instance parameter dictionary.
        /// </summary>
        private enum StreamQueueServerLayout
        {
            SrcEnable,
            ClockSelect,
            RateSelect
        }
    }
}
