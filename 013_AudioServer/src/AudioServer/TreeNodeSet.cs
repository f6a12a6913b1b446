/*
 * Implements a two-input block whose DSP side is an adder process taken from the engine's pool.
 * Each input is a nested ToolbarHelper owning trim, in, polarity and pre-trim solo functions, and
 * the block constructor registers all eight with StoreFunction. DisposeMenu takes an adder and
 * SaveFunction returns it, both under the cancelList lock, which ReduceForm and QuoteConfig also
 * take. When trim or in updates, its function calls the helper's ReduceForm, which calls the
 * block's ReduceForm to write that input's linear gain to Gain or GainB. FormatPath keeps the solo
 * feed that OrderDeployment later consults.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;
    
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AssignerLib.Adaptors;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.DisplayUtils;
    using PRIRORA.Severity;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.UtilsLib;

    class TreeNodeSet : BitmapSettings, GroupInfo
    {
        /// <summary>
        /// Public view of the block's trace source, used by the trim and in functions for their
        /// traces.
        /// </summary>
        public static SeverityTraceSource nameToken => traceSource;
        
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MultiInputBlock");

        protected override void DisposeMenu()
        {
            // Same lock as SaveFunction, ReduceForm and QuoteConfig, so none of them reads the
            // adder while it is being swapped.
            lock (this.cancelList)
            {
                this.Adder = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Adders.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (this.cancelList)
            {
                // Freed only when present, so a repeated call or a call before DisposeMenu frees
                // nothing; clearing it makes later ReduceForm and QuoteConfig calls skip the
                // adder.
                if (this.Adder != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Adders.Free(this.Adder);
                }
                this.Adder = null;
            }
        }

        internal void ReduceForm(ToolbarHelper input)
        {
            lock (this.cancelList)
            {
                // With no adder, before DisposeMenu or after SaveFunction, the update is dropped;
                // nothing is cached, so a change made then reaches the DSP only on a later
                // ReduceForm call.
                if (this.Adder != null)
                {
                    // Both stay 0 when the in switch is off, so the input is written with gain 0
                    // and the trace reports 0dB.
                    double gainDb = 0;
                    double gain = 0;
                    bool @in = input.FormatEditor.CurrentBoolValue.BoolValue;
                    if (@in)
                    {
                        gainDb = input.ReduceServer.CurrentRealValue.RealValue;
                        // Trim is in decibels; DBToGain gives the linear factor, and an active
                        // polarity flips its sign, so a factor g becomes -g.
                        gain = ProcessingBlockUtils.DBToGain(gainDb);

                        if (input.SaveBuilder.CurrentBoolValue.BoolValue)
                        {
                            gain *= -1;
                        }
                    }

                    // OneBasedIndex picks the adder slot: 1 writes Gain and 2 writes GainB; any
                    // other number reaches the assert and writes nothing.
                    switch (input.OneBasedIndex)
                    {
                        case 1:
                        {
                            this.Adder.Gain = gain;
                        } break;

                        case 2:
                        {
                            this.Adder.GainB = gain;
                        } break;

                        default:
                        {
                            PriroraAssert.Assert(false);
                        } break;
                    }
                    // The third argument is empty for input 1 and "B" otherwise, naming the
                    // property just written.
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                              "Updated \"{0} {1}\" MultiInput DSP Gain{2} with {3}dB (gain {4}) IO Switch = {5}",
                                              this.Regularity, this.Regular,
                                              input.OneBasedIndex == 1 ? "" : "B",
                                              gainDb, gain, @in);
                }
            }
        }

        public RealGenericFunction OrderPath(int index)
        {
            // One-based: 1 returns inputs[0]'s trim, and 0 or 3 throws from the list indexer.
            return this.inputs[index - 1].ReduceServer;
        }

        public void nameInstance(ProcessingBlock block, int index)
        {
            // Zero-based here, unlike OrderPath: 0 and 1 reach an input, larger values are
            // ignored, and negative ones throw.
            if (index < this.inputs.Count)
            {
                this.inputs[index].OrderOptions.PublishConnection(false);
            }
        }

        void GroupInfo.FormatPath(SoloBusToFeed feed)
        {
            // Stored before the loop, so any OrderDeployment call made during or after it sees the
            // new feed.
            this.soloBusToFeed = feed;
            this.inputs.ForEach((TreeNodeSet.ToolbarHelper input) => input.OrderOptions.NavigateActivator());
        }

        /// <summary>
        /// Matches the two numbers produced by PublishEmulator.
        /// </summary>
        public sealed override int NumInputs => 2;

        private AdderProcess Adder
        {
            // Held in the inherited messageList; the as cast gives null if that holds anything
            // other than an AdderProcess.
            get { return this.messageList as AdderProcess; }
            set { this.messageList = value; }
        }

        /// <summary>
        /// One-based input numbers 1 and 2, used here to build the inputs and in DockingPaneFactory
        /// to build designers.
        /// </summary>
        public static IEnumerable<int> PublishEmulator => Enumerable.Range(1, 2);
        private SoloBusToFeed soloBusToFeed;
        private readonly List<ToolbarHelper> inputs;

        /// <summary>
        /// Written from its caller (TeltanexSerializer): one input for each number of
        /// PublishEmulator, each input's functions stored on the block.
        /// </summary>
        public TreeNodeSet(AssignerRegularity regularity, int regular, AutoSection section, LedColourType colour)
            : base(regularity, regular, section, colour, false, false)
        {
            // Each number becomes that helper's OneBasedIndex, so inputs[0] is input 1.
            this.inputs = PublishEmulator.Select(index => new ToolbarHelper(index, this, regularity, regular)).ToList();
            // Each helper exposes four functions, so eight are stored; the helpers must have built
            // their Functions before this loop reads them.
            foreach (GenericFunction function in this.inputs.SelectMany(input => input.Functions))
            {
                StoreFunction(function);
            }
        }


        internal class ToolbarHelper : TextFileToken, StreamOptions, TeltanexHelper
        {
            public ToolbarHelper(
                int componentIndex,
                TreeNodeSet multiInputBlock,
                AssignerRegularity regularity,
                int regular)
            {
                PriroraAssert.Assert(componentIndex >= 0);
                this.OneBasedIndex = componentIndex;
                this.multiInputBlock = multiInputBlock;

                // Each element is also assigned to its field, so the array and the accessors below
                // refer to the same instances. Every function receives this helper, so its updates
                // come back through it. The trim and in constructors take the index and the input
                // in opposite orders.
                this.Functions = new GenericFunction[]
                {
                    this.trim = new MultiInputTrimFunction(
                                        "MultiInputTrim",
                                        regular,
                                        regularity,
                                        this.OneBasedIndex,
                                        this,
                                        new RealValueEventArgs(0)),
                    this.inSwitch = new MultiInputInFunction(
                                        "MultiInputIn",
                                        regular,
                                        regularity,
                                        this,
                                        this.OneBasedIndex,
                                        BoolValueEventArgs.False),
                    this.polarity = new IconCollection(
                                        "InputPolarity",
                                        regularity,
                                        regular,
                                        this.OneBasedIndex,
                                        this,
                                        null),
                    this.preTrimSolo = new PluginDictionary(
                                        "PreTrimSolo",
                                        regularity,
                                        regular,
                                        this.OneBasedIndex,
                                        this,
                                        StandardLegends.PreTrimSoloLegends)
                };

                new LatchToMomentarySwitch(
                                       "PreTrimSolo",
                                       regularity,
                                       regular,
                                       this.OneBasedIndex,
                                       "MomentaryPreTrimSolo",
                                       true);
            }

            /// <summary>
            /// ReduceForm reads these: trim as dB via ReduceServer, the in switch via FormatEditor
            /// and polarity via SaveBuilder.
            /// </summary>
            public MultiInputTrimFunction ReduceServer => this.trim;
            public MultiInputInFunction FormatEditor => this.inSwitch;
            public IconCollection SaveBuilder => this.polarity;
            public PluginDictionary OrderOptions => this.preTrimSolo;

            public IEnumerable<GenericFunction> Functions { get; private set; }
            /// <summary>
            /// The owning block; the trim and in functions take their storage AutoSection from it.
            /// </summary>
            public ProcessingBlock EnableDockingPane => this.multiInputBlock;
            public int OneBasedIndex { get; private set; }


            public void ReduceForm()
            {
                // Delegates so the gain is computed under the block's lock, using the block's
                // adder.
                this.multiInputBlock.ReduceForm(this);
            }

            bool TeltanexHelper.OrderDeployment(AssignerRegularity regularity, int regular)
            {
                // Uses the feed last set by FormatPath, which holds null until that has run.
                return SoloFeedHelpers.FeedsSoloBus(this.multiInputBlock.soloBusToFeed, regularity, regular);
            }

            int? TeltanexHelper.QuoteConfig()
            {
                int? calc = null;
                // Same lock as DisposeMenu and SaveFunction, so the adder cannot be freed between
                // the null check and the read.
                lock (this.multiInputBlock.cancelList)
                {
                    if (this.multiInputBlock.Adder != null)
                    {
                        // Zero-based route slot: input 2 asks for route 1. The result stays null
                        // while no adder is allocated.
                        calc = this.multiInputBlock.Adder.GetInputRoute(this.OneBasedIndex - 1);
                    }
                }
                return calc;
            }

            void TeltanexHelper.AllocateBuilder()
            {
                // Re-activates only this input's pre-trim solo, where FormatPath does it for both
                // inputs.
                this.preTrimSolo.NavigateActivator();
            }

            FormatComponent TeltanexHelper.CleanEditor => this.multiInputBlock.FormatComponent;

            /// <summary>
            /// Always null; this input supplies no panner gains.
            /// </summary>
            IPannerGains TeltanexHelper.NavigateMemory() => null;


            private readonly TreeNodeSet multiInputBlock;
            private readonly MultiInputTrimFunction trim;
            private readonly MultiInputInFunction inSwitch;
            private readonly IconCollection polarity;
            private readonly PluginDictionary preTrimSolo;
        }
    }
}
