/*
 * Implements a two-input summing block in which each input is a TextFileType grouping a trim, an
 * on switch, a polarity switch and a pre-trim solo. A change to an input reaches UncheckTextFile,
 * which turns its controls into one gain and writes it to Gain or GainB of the AdderProcess. The
 * adder is taken from the DSP engine in RemoveSelection and returned in CleanFunction. Those two
 * methods, the gain update and the route lookup all lock previousSyncObjectAndfirstAddress. The
 * solo bus set through AddinResolver.CloneEmulator is read by each input's solo-feed check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;

namespace AudioServer
{
    internal class ViewDesigner : TreeNodeSerializer, AddinResolver
    {
        public const int addressAvailableAndfirstAddress = 2;
        private static readonly SeverityTraceSource logSet = new SeverityTraceSource("MultiInputBlock");
        private readonly List<TextFileType> inputs;
        private SoloBusToFeed soloBusToFeed;
        public static SeverityTraceSource captionID => logSet;

        /// <summary>
        /// Views the inherited rootUriAndfirstAddress as an AdderProcess. It yields null when
        /// nothing is allocated or the field holds another type, and every caller treats null as
        /// "no adder".
        /// </summary>
        private AdderProcess Adder
        {
            get => rootUriAndfirstAddress as AdderProcess;
            set => rootUriAndfirstAddress = value;
        }

        public sealed override int NumInputs => addressAvailableAndfirstAddress;

        /// <summary>
        /// Yields the one-based input numbers 1 and 2.
        /// </summary>
        public static IEnumerable<int> RegisterSymbol => Enumerable.Range(1, addressAvailableAndfirstAddress);

        /// <summary>
        /// Converts a one-based number to a list position, so 1 maps to inputs[0]. A value of 0, or
        /// one above the list count, throws ArgumentOutOfRangeException.
        /// </summary>
        public RealGenericFunction SearchProcess(int oneBasedIndex)
            => inputs[oneBasedIndex - 1].LoadPane;

        protected override void RemoveSelection()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                Adder = DspEngine.AddCommand.Adders.Allocate();
            }
        }

        protected override void CleanFunction()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                // Frees only when an adder is held, then clears the reference, so repeated calls
                // release it once.
                if (Adder != null)
                {
                    DspEngine.AddCommand.Adders.Free(Adder);
                }

                Adder = null;
            }
        }
        internal void UncheckTextFile(TextFileType input)
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                // With no adder allocated the call does nothing, and the value is not kept. It
                // reaches the DSP only if this runs again after allocation.
                if (Adder != null)
                {
                    // Both gains stay 0.0 when the input is switched off, so a disabled input
                    // writes zero whatever its trim or polarity.
                    double logicalGainA = 0.0;
                    double logicalGain = 0.0;
                    bool isEnabled = input.ShowConnection.CurrentBoolValue.BoolValue;
                    if (isEnabled)
                    {
                        logicalGainA = input.LoadPane.CurrentRealValue.RealValue;
                        // The trace below labels logicalGainA as dB and logicalGain as gain.
                        // Polarity flips only the converted value, so the logged dB figure never
                        // changes sign.
                        logicalGain = PathManager.ReplaceDomain(logicalGainA);

                        if (input.QuoteIcon.CurrentBoolValue.BoolValue)
                        {
                            logicalGain *= -1.0;
                        }
                    }

                    // Input 1 drives Gain and input 2 drives GainB. Any other number fails the
                    // assertion and writes nothing.
                    switch (input.OneBasedIndex)
                    {
                        case 1:
                            Adder.Gain = logicalGain;
                            break;
                        case 2:
                            Adder.GainB = logicalGain;
                            break;
                        default:
                            PriroraAssert.Assert(false);
                            break;
                    }

                    logSet.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "Updated \"{0} {1}\" MultiInput DSP Gain{2} with {3}dB (gain {4}) IO Switch = {5}",
                        ResolveDrive, DisconnectPackage, input.OneBasedIndex == 1 ? "" : "B", logicalGainA,
                        logicalGain, isEnabled);
                }
            }
        }

        /// <summary>
        /// index is zero-based here, and only the upper bound is checked. source is not used.
        /// </summary>
        public void rootData(ConditionAttribute source, int index)
        {
            if (index < inputs.Count)
            {
                inputs[index].NavigateGroup.RebuildComponent(false);
            }
        }

        void AddinResolver.CloneEmulator(SoloBusToFeed soloBus)
        {
            // The bus is stored before the inputs are rechecked, so any input that reads
            // soloBusToFeed during CheckNetwork sees the new bus.
            soloBusToFeed = soloBus;
            inputs.ForEach(td => td.NavigateGroup.CheckNetwork());
        }

        /// <summary>
        /// Holds one input's controls. The four functions are built once in the constructor and
        /// exposed both one by one and together through Functions.
        /// </summary>
        internal class TextFileType : ActivityContext, FormToken, MenuSettings
        {
            private readonly ViewDesigner owner;
            private readonly ActionList trim;
            private readonly DeviceService inputSwitch;
            private readonly PathScope polarity;
            private readonly ActivityTree preTrimSolo;
            private IEnumerable<GenericFunction> functions;
            private int oneBasedIndex;
            public TextFileType(int index, ViewDesigner parent, AssignerRegularity regularity, int ownerId)
            {
                // The value is stored unchanged as OneBasedIndex, so callers must pass 1 or 2.
                // UncheckTextFile switches on this number and ToggleXmlFile subtracts one from it.
                PriroraAssert.Assert(index >= 0);
                OneBasedIndex = index;
                owner = parent;
                // Each field is assigned inside the array initialiser, so the named properties and
                // Functions refer to the same instances.
                Functions = new GenericFunction[]
                {
                    trim = new ActionList(
                        "MultiInputTrim", ownerId, regularity, OneBasedIndex, this,
                        new RealValueEventArgs(0.0)),
                    inputSwitch = new DeviceService(
                        "MultiInputIn", ownerId, regularity, this, OneBasedIndex),
                    polarity = new PathScope("InputPolarity", regularity, ownerId, OneBasedIndex, this),
                    preTrimSolo = new ActivityTree(
                        "PreTrimSolo", regularity, ownerId, OneBasedIndex,
                        this, StandardLegends.PreTrimSoloLegends)
                };


                new LatchToMomentarySwitch("PreTrimSolo", regularity, ownerId, OneBasedIndex, "MomentaryPreTrimSolo");
            }

            public ActionList LoadPane => trim;

            public DeviceService ShowConnection => inputSwitch;

            public PathScope QuoteIcon => polarity;

            public ActivityTree NavigateGroup => preTrimSolo;

            public IEnumerable<GenericFunction> Functions
            {
                get => functions;
                private set => functions = value;
            }

            public ConditionAttribute UnregisterProject => owner;

            public int OneBasedIndex
            {
                get => oneBasedIndex;
                private set => oneBasedIndex = value;
            }

            public void UncheckTextFile()
            {
                owner.UncheckTextFile(this);
            }

            bool MenuSettings.CleanControl(AssignerRegularity regularity, int ownerId) 
                => SoloFeedHelpers.FeedsSoloBus(owner.soloBusToFeed, regularity, ownerId);

            int? MenuSettings.ToggleXmlFile()
            {
                int? retVal = null;
                // Holding the owner's lock stops the adder being freed between the null check and
                // GetInputRoute. The result is null when no adder is allocated, and the route is
                // looked up by zero-based input position.
                lock (owner.previousSyncObjectAndfirstAddress)
                {
                    if (owner.Adder != null)
                    {
                        retVal = owner.Adder.GetInputRoute(OneBasedIndex - 1);
                    }
                }
                return retVal;
            }

            void MenuSettings.ChangeGroup()
            {
                preTrimSolo.CheckNetwork();
            }

            ServerOptions MenuSettings.DeleteMenu => owner.DeleteMenu;

            AssistantHelper MenuSettings.UpdateMenu()
            {
                //not applicable
                return null;
            }
        }
    }
}
