/*
 * Mixes two inputs through an adder DSP resource and defines the functions behind its controls,
 * along with controls that forward value changes to other owners. PaneList keeps its adder in a
 * base field and guards it with a lock on the base previousSession object. UncheckXmlFile
 * allocates the adder and ChangeConnection frees it; any gain update or route query in between
 * sees either null or a live adder. When an input's in switch updates hardware, ResourceSite calls
 * the input's ClearOutline, which calls PaneList.ClearOutline to recompute that input's gain. The
 * other function classes trace the new value and call a method on their owner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class PaneList : ControlInfo, LineLoader
    {
        /// <summary>
        /// Two inputs: DeployReference yields indices 1 and 2, and ClearOutline's switch only
        /// handles those two.
        /// </summary>
        public sealed override int NumInputs => 2;

        /// <summary>
        /// One-based input indices 1 and 2, matching OneBasedIndex on each PartitionAttribute.
        /// </summary>
        public static IEnumerable<int> DeployReference => Enumerable.Range(1, 2);

        /// <summary>
        /// One trace source shared by every PaneList instance; queryHeader exposes it so
        /// ResourceSite can log to the same source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MultiInputBlock");

        public static SeverityTraceSource queryHeader => traceSource;

        /// <summary>
        /// Set by DisconnectResource and read by each input's SortResource; it stays null until the
        /// first DisconnectResource call.
        /// </summary>
        private SoloBusToFeed soloBusToFeed;

        /// <summary>
        /// The adder lives in the base wrapperEnabled field; the as cast gives null when that field
        /// is empty or holds another type. Every read and write here happens inside the
        /// previousSession lock.
        /// </summary>
        private AdderProcess Adder
        {
            get => base.wrapperEnabled as AdderProcess;

            set => base.wrapperEnabled = value;
        }

        /// <summary>
        /// Stored in zero-based order, so input N is at position N - 1.
        /// </summary>
        private readonly List<PartitionAttribute> inputs;

        /// <summary>
        /// Takes a one-based index, so ShowView(1) returns the trim function of inputs[0]; an index
        /// outside 1..Count makes the list indexer throw.
        /// </summary>
        public RealGenericFunction ShowView(int oneBasedIndex)
        {
            return inputs[oneBasedIndex - 1].ToggleEditor;
        }

        /// <summary>
        /// Takes the adder from the engine pool inside the lock so a concurrent gain update never
        /// sees a half-assigned field.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (base.previousSession)
            {
                Adder = DspEngine.AddCommand.Adders.Allocate();
            }
        }

        /// <summary>
        /// Returns the adder to the pool and clears the field, so later ClearOutline and
        /// CheckComponent calls skip DSP work. With no adder allocated, the call only sets the
        /// field to null.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (base.previousSession)
            {
                if (Adder != null)
                {
                    DspEngine.AddCommand.Adders.Free(Adder);
                }
                Adder = null;
            }
        }

        /// <summary>
        /// Recomputes one input's linear gain from its in switch, trim and polarity, then writes it
        /// to the adder slot for that input. Nothing happens while no adder is allocated.
        /// </summary>
        internal void ClearOutline(PartitionAttribute input)
        {
            lock (base.previousSession)
            {
                if (Adder != null)
                {
                    // Both values start at zero, so a switched-out input is written a gain of 0.0,
                    // muting it whatever its trim is.
                    double trim = 0.0;

                    double gain = 0.0;

                    bool isIn = input.LoadReference.CurrentBoolValue.BoolValue;
                    // Example: with the switch off and trim set to 6 dB, trim and gain both stay
                    // 0.0, and the trace logs 0dB, gain 0.
                    if (isIn)
                    {
                        trim = input.ToggleEditor.CurrentRealValue.RealValue;
                        // The trim is a dB value that DBToGain turns into the multiplier the adder
                        // takes.
                        gain = ProcessingBlockUtils.DBToGain(trim);

                        // The polarity flag negates the gain. It only matters while the input is
                        // switched in, because a gain of 0.0 has no sign to flip.
                        if (input.SplitBitmap.CurrentBoolValue.BoolValue)
                        {
                            gain *= -1.0;
                        }
                    }

                    // Input 1 drives Gain and input 2 drives GainB; any other index trips the
                    // assert and leaves both slots untouched.
                    switch (input.OneBasedIndex)
                    {
                        case 1:
                            Adder.Gain = gain;
                            break;
                        case 2:
                            Adder.GainB = gain;
                            break;
                        default:
                            PriroraAssert.Assert(false);
                            break;
                    }
                    // Appends "B" to the logged name only for input 2, mirroring the Gain/GainB
                    // split above.
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updated \"{0} {1}\" MultiInput DSP Gain{2} with {3}dB (gain {4}) IO Switch = {5}", new object[] { base.Regularity, base.Regular, input.OneBasedIndex == 1 ? "" : "B", trim, gain, isIn });
                }
            }
        }

        /// <summary>
        /// Here index counts from zero, unlike ShowView; an index at or beyond Count is ignored.
        /// The block argument is not read.
        /// </summary>
        public void previousCategory(ProcessingBlock block, int index)
        {
            if (index < inputs.Count)
            {
                inputs[index].BatchBuildPlugin.ViewTemplate(false);
            }
        }

        /// <summary>
        /// Stores the feed before touching the inputs, so anything reached from UncheckDockingPane
        /// that reads soloBusToFeed through SortResource sees the new value.
        /// </summary>
        void LineLoader.DisconnectResource(SoloBusToFeed feed)
        {
            soloBusToFeed = feed;
            inputs.ForEach((PartitionAttribute input) => input.BatchBuildPlugin.UncheckDockingPane());
        }

        /// <summary>
        /// One input of the block. It owns that input's four control functions and answers Bookmark
        /// queries with the owner's adder and solo feed.
        /// </summary>
        internal class PartitionAttribute : WindowResolver, ClientSerializer, Bookmark
        {
            private readonly PaneList owner;

            private readonly ClientSettings trim;

            private readonly ResourceSite inSwitch;

            private readonly ResourceToken polarity;

            private readonly ConditionType preTrimSolo;

            private IEnumerable<GenericFunction> functions;

            private int oneBasedIndex;

            /// <summary>
            /// The index passed in is stored as OneBasedIndex and given to each function, so
            /// callers pass 1 or 2.
            /// </summary>
            public PartitionAttribute(int index, PaneList block, AssignerRegularity regularity, int instance)
            {
                PriroraAssert.Assert(index >= 0);

                OneBasedIndex = index;

                owner = block;

                // Each function is assigned to its field inside the array initializer, so the
                // field accessors and Functions refer to the same four objects, in the order trim,
                // in switch, polarity, pre-trim solo.
                Functions = new GenericFunction[]
                                {
                                    trim = new ClientSettings("MultiInputTrim", instance, regularity, OneBasedIndex, this, new RealValueEventArgs(0.0)),
                                    inSwitch = new ResourceSite("MultiInputIn", instance, regularity, this, OneBasedIndex, BoolValueEventArgs.False),
                                    polarity = new ResourceToken("InputPolarity", regularity, instance, OneBasedIndex, this),
                                    preTrimSolo =
                                        new ConditionType("PreTrimSolo", regularity, instance, OneBasedIndex, this,
                                                                  StandardLegends.PreTrimSoloLegends),
                                };
                new LatchToMomentarySwitch("PreTrimSolo", regularity, instance, OneBasedIndex,
                                                    "MomentaryPreTrimSolo");
            }

            /// <summary>
            /// The trim that ClearOutline converts from dB.
            /// </summary>
            public ClientSettings ToggleEditor => trim;

            /// <summary>
            /// Its boolean value decides whether ClearOutline writes a real gain or 0.0.
            /// </summary>
            public ResourceSite LoadReference => inSwitch;

            /// <summary>
            /// Its boolean value selects negative gain in ClearOutline.
            /// </summary>
            public ResourceToken SplitBitmap => polarity;

            public ConditionType BatchBuildPlugin => preTrimSolo;

            public IEnumerable<GenericFunction> Functions
            {
                get => functions;

                private set => functions = value;
            }

            /// <summary>
            /// The owning block; ResourceSite reads its AutoSection through this property.
            /// </summary>
            public ProcessingBlock FreeBookmark => owner;

            public int OneBasedIndex
            {
                get => oneBasedIndex;

                private set => oneBasedIndex = value;
            }

            /// <summary>
            /// Entry point from ResourceSite.UpdateHardware; the gain work and locking happen in
            /// the owner.
            /// </summary>
            public void ClearOutline()
            {
                owner.ClearOutline(this);
            }

            /// <summary>
            /// Delegates to SoloFeedHelpers with the owner's current feed, which is null until
            /// DisconnectResource has run.
            /// </summary>
            bool Bookmark.SortResource(AssignerRegularity regularity, int index)
            {
                return SoloFeedHelpers.FeedsSoloBus(owner.soloBusToFeed, regularity, index);
            }

            /// <summary>
            /// Returns null while no adder is allocated. Otherwise it asks the adder for the route
            /// of this input, converting the one-based index to zero-based (input 2 asks for route
            /// 1).
            /// </summary>
            int? Bookmark.CheckComponent()
            {
                int? route = null;

                // Locks the same object as allocation and freeing, so the adder cannot be freed
                // between the null check and the query.
                lock (owner.previousSession)
                {
                    if (owner.Adder != null)
                    {
                        route = owner.Adder.GetInputRoute(OneBasedIndex - 1);
                    }
                }

                return route;
            }

            void Bookmark.EnableDeployment()
            {
                preTrimSolo.UncheckDockingPane();
            }

            FormatComponent Bookmark.ConnectAssembly => owner.FormatComponent;

            /// <summary>
            /// Always returns null, since no panner gains are provided for these inputs.
            /// </summary>
            IPannerGains Bookmark.PublishForm()
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A real-valued control ranging from 0 to 40 with default 0, shown in decibels on a linear
    /// knob. Its snapshot storage and grouping work by offset. A hardware update calls the owner's
    /// ResolveActivity with this control's band number.
    /// </summary>
    internal class EditorCollection : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);

        private FormResolver compressor;

        private int band;

        public EditorCollection(string name, int instance, AssignerRegularity regularity, int index, int bandNumber, FormResolver owner)
            : base(DefaultValue, 0.0, 40.0, double.NaN, double.NaN, false)
        {
            compressor = owner;
            band = bandNumber;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, instance, index,
                                                                    DisplayAs.Decibels, StandardLegends.DynKneeLegends,
                                                                    this, false,
                                                                    ScaleType.Linear),
                              new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                              new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            FormResolver.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                 "MultiBandCompKneeFunction: UpdateHardware(m_band={0}) called with value {1}",
                                 new object[] { band, CurrentRealValue });
            compressor.ResolveActivity(band);
        }
    }

    /// <summary>
    /// A real-valued control ranging from 30 to 1000 with default 30, shown in Hz on a logarithmic
    /// knob. It uses factor-based snapshot storage and grouping rather than offset-based ones. A
    /// hardware update calls FreeTextFile on the owner without a band number.
    /// </summary>
    internal class FormAttribute : RealGenericFunction
    {
        private FormResolver compressor;

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(30.0);

        public FormAttribute(string name, int instance, AssignerRegularity regularity, int index, FormResolver owner) : base(DefaultValue, 30.0, 1000.0, double.NaN, double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, instance, index,
                                                                              DisplayAs.Hz,
                                                                              new string[] { "LoF", "LoFreq", "Lo Freq" }, this, false,
                                                                              ScaleType.Logarithmic, double.NaN, double.NaN, 0.4),
                              new FactorRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                              new FactorRelativeMasterSlaveGenericGrouping(this, null));

            // Assigned after SetFunctions, whereas the sibling classes set their owner field
            // first.
            compressor = owner;
        }

        protected override void UpdateHardware()
        {
            FormResolver.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                            "MultiBandCompLowFreqFunction: UpdateHardware() called with value {0}",
                                            new object[] { CurrentRealValue });
            compressor.FreeTextFile();
        }
    }

    /// <summary>
    /// A real-valued control ranging from -48 to 12 with default 0, shown in decibels on a linear
    /// knob. A hardware update calls EnableAspect on the owner with this control's band number.
    /// </summary>
    internal class ActivityStream : RealGenericFunction
    {
        private FormResolver compressor;

        private int band;

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);

        public ActivityStream(string name, int instance, AssignerRegularity regularity, int index, int bandNumber, FormResolver owner)
            : base(DefaultValue, -48.0, 12.0, double.NaN, double.NaN, false)
        {
            compressor = owner;
            band = bandNumber;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, instance, index,
                                                                    DisplayAs.Decibels, StandardLegends.DynThresholdLegends,
                                                                    this, false,
                                                                    ScaleType.Linear),
                              new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                              new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            FormResolver.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                            "MultiBandCompThresholdFunction: UpdateHardware(m_band={0}) called with value {1}",
                                            new object[] { band, CurrentRealValue });
            compressor.EnableAspect(band);
        }
    }

    /// <summary>
    /// A switch control whose snapshot storage uses the AutoSection of the block reached through
    /// owner.FreeBookmark. For a PartitionAttribute that block is the owning PaneList.
    /// </summary>
    internal class ResourceSite : BoolGenericFunction
    {
        private readonly WindowResolver input;

        public ResourceSite(string name, int instance, AssignerRegularity regularity, WindowResolver owner, int index, BoolValueEventArgs defaultValue)
            : base(defaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, instance, index,
                                                                         StandardLegends.InLegends, this),
                              new SnapshotStorageGenericStorage(this, owner.FreeBookmark.AutoSection),
                              new BoolRelativeMasterSlaveGenericGrouping(this));

            input = owner;
        }

        /// <summary>
        /// Routes the change to the input, which recomputes the gain for both on and off states.
        /// </summary>
        protected override void UpdateHardware()
        {
            PaneList.queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                            "MultiInputInFunction: Update Hardware called with value {0}", new object[] { CurrentBoolValue });
            input.ClearOutline();
        }
    }

    /// <summary>
    /// An enum control for one tap, with legends carrying a per-tap suffix. A hardware update calls
    /// BuildPackage on the owner with the zero-based tap index.
    /// </summary>
    internal class FunctionQueue : EnumGenericFunction<MultiTapDelayFilterType>
    {
        private readonly AssemblyStack delay;

        private readonly int tapIndex;

        private static readonly EnumValueEventArgs<MultiTapDelayFilterType> DefaultValue = new EnumValueEventArgs<MultiTapDelayFilterType>(MultiTapDelayFilterType.None);

        public FunctionQueue(string name, int instance, AssignerRegularity regularity, int tap, AssemblyStack owner, string suffix)
            : base(DefaultValue, null, false)
        {
            delay = owner;

            string[] baseLegends = StandardLegends.FilterTypeLegends;

            // The array is one longer than the base legends. Entry 0 is the first base legend
            // without a suffix, followed by every base legend with the suffix. Example: base
            // legends {X, Y} with suffix 2 give {X, X2, Y2}.
            string[] legends = new string[baseLegends.Length + 1];
            legends[0] = baseLegends[0];
            for (int i = 0; i < baseLegends.Length; i++)
            {
                legends[i + 1] = baseLegends[i] + suffix;
            }

            SetFunctions(new EnumGenericAssignerFunction<MultiTapDelayFilterType>(name, regularity, instance, tap,
                                                                              legends, this),
                              new SnapshotStorageGenericStorage(this, delay.AutoSection),
                              new LinkToMasterSlaveGenericGrouping(this));
            // Converts the one-based tap to zero-based, so tap 1 is stored as 0.
            tapIndex = tap - 1;
        }

        protected override void UpdateHardware()
        {
            AssemblyStack
                .rootFont.TraceEvent(TraceEventType.Verbose, 0,
                          "MultiTapDelayFilterTypeFunction: Update Hardware called with value {0}",
                          new object[] { CurrentEnumValue.EnumValue });
            delay.BuildPackage(tapIndex);
        }
    }

    /// <summary>
    /// A percentage control ranging from 0 to 100 with default 100. It has no tap index, so
    /// ExitStub receives no per-tap argument.
    /// </summary>
    internal class ToolbarConverter : RealGenericFunction
    {
        private AssemblyStack delay;

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);

        public ToolbarConverter(string name, int instance, AssignerRegularity regularity, int index, AssemblyStack owner)
            : base(DefaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            delay = owner;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, instance, index,
                                                                    DisplayAs.Percent, StandardLegends.FxMixLegends,
                                                                    this, false,
                                                                    ScaleType.Linear),
                              new OffsetRealSnapshotStorageGenericStorage(this, delay.AutoSection),
                              new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            AssemblyStack.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                       "MultiTapDelayMixFunction: Update Hardware called with value {0}",
                                       new object[] { CurrentRealValue });
            delay.ExitStub();
        }
    }

    /// <summary>
    /// A real-valued control for one tap, ranging from 0.01 to 10 with default 0.1, shown in Hz on
    /// a logarithmic knob. It uses plain snapshot storage and link grouping rather than the offset
    /// versions.
    /// </summary>
    internal class PageEditor : RealGenericFunction
    {
        private readonly AssemblyStack delay;

        private readonly int tapIndex;

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.1);

        public PageEditor(string name, int instance, AssignerRegularity regularity, int tap, AssemblyStack owner, string suffix)
            : base(DefaultValue, 0.01, 10.0, double.NaN, double.NaN, false)
        {
            delay = owner;

            string[] baseLegends = StandardLegends.ModRateLegends;

            // Builds the legends the same way as FunctionQueue: the unsuffixed first legend, then
            // every base legend with the suffix.
            string[] legends = new string[baseLegends.Length + 1];
            legends[0] = baseLegends[0];
            for (int i = 0; i < baseLegends.Length; i++)
            {
                legends[i + 1] = baseLegends[i] + suffix;
            }

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, instance,
                                                                              tap, DisplayAs.Hz,
                                                                              legends, this, false,
                                                                              ScaleType.Logarithmic, double.NaN, double.NaN, 0.4),
                              new SnapshotStorageGenericStorage(this, delay.AutoSection),
                              new LinkToMasterSlaveGenericGrouping(this));
            // Converts the one-based tap to zero-based, so tap 3 is passed to OrderPackage as 2.
            tapIndex = tap - 1;
        }

        protected override void UpdateHardware()
        {
            AssemblyStack.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                   "MultiTapDelayModRateFunction: Update Hardware called with value {0}",
                                   new object[] { CurrentRealValue });
            delay.OrderPackage(tapIndex);
        }
    }
}
