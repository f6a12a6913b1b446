/*
 * Defines switch and knob functions that pass control changes to audio processing blocks, plus a
 * model that turns one EQ band into biquad pole-zero sections. The Talk and Tone switches tell
 * their PluginStream when their hardware needs updating, and keep snapshot state on its
 * AutoSection. The node-select and per-node gain functions leave UpdateHardware empty. Instead,
 * their assigner subclasses, PaneProvider and AssistantDictionary, forward each accepted value to
 * valuesList, which calls DrawEQBlock with the node id. DrawEQTreeNode derives a slope factor from
 * the band edges and gain, picks a section count from it, and places poles and zeros at the
 * current sample rate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// Boolean Function that controls whether TALK is engaged
    /// </summary>
    class EditorLoader : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue=BoolValueEventArgs.False;
        private static readonly string[] Legends={"Talk"};
        /// <summary>
        /// The Talk switch starts False, and its switch assigner, AutoSection snapshot storage and
        /// master-slave grouping all take this function as their owner.
        /// </summary>
        public EditorLoader(string knobFunctionName, AssignerRegularity bankNumber, int sortingOrder, int numButtons, PluginStream processingBlock)
            :base(DefaultValue,false)
        {
            this.processingBlock=processingBlock;

            SetFunctions(
                new SwitchGenericAssignerFunction(knobFunctionName, bankNumber, sortingOrder, numButtons,Legends, this),
                new SnapshotStorageGenericStorage(this, processingBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        readonly PluginStream processingBlock;

        /// <summary>
        /// No value is passed to AllocateCommand, so this override only signals the block.
        /// </summary>
        protected override void UpdateHardware()
        {
            processingBlock.AllocateCommand();
        }
    }

    /// <summary>
    /// Built like EditorLoader but with the Tone legend, and its hardware update calls
    /// EnableToolbar instead.
    /// </summary>
    class ControlInfo : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue=BoolValueEventArgs.False;
        private static readonly string[] Legends={"Tone"};
        public ControlInfo(string knobFunctionName, AssignerRegularity bankNumber, int sortingOrder, int numButtons, PluginStream processingBlock)
            :base(DefaultValue,false)
        {
            this.processingBlock=processingBlock;

            SetFunctions(
                new SwitchGenericAssignerFunction(knobFunctionName, bankNumber, sortingOrder, numButtons,Legends, this),
                new SnapshotStorageGenericStorage(this, processingBlock.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        readonly PluginStream processingBlock;

        protected override void UpdateHardware()
        {
            processingBlock.EnableToolbar();
        }
    }

    /// <summary>
    /// Switch assigner that, after the base handling, hands the resulting value to the node-select
    /// function that owns it.
    /// </summary>
    class PaneProvider : SwitchGenericAssignerFunction
    {
        public PaneProvider(string knobFunctionName, AssignerRegularity bankNumber, int sortingOrder, int numButtons, string[] defaultLegends, DrawEQBandIsNodeGenericFunction function)
            : base(knobFunctionName, bankNumber, sortingOrder, numButtons, defaultLegends, function) { }
        /// <summary>
        /// Null when the owner is not a DrawEQBandIsNodeGenericFunction, because of the as cast,
        /// and AssignerAction then forwards nothing.
        /// </summary>
        public DrawEQBandIsNodeGenericFunction SavePackage { get { return GenericFunction as DrawEQBandIsNodeGenericFunction; } }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var ret = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            // A press that the base marks with ignoreAction never reaches valuesList, but ret is
            // returned either way.
            if (!ignoreAction && SavePackage != null)
                SavePackage.valuesList(ret);
            return ret;
        }
    }

    /// <summary>
    /// Boolean Function for a node select switch.
    /// </summary>
    class DrawEQBandIsNodeGenericFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue=BoolValueEventArgs.False;
        static readonly FormattedLegendCache NodeLegendCache=new FormattedLegendCache(new[] {"Node","Node {0}"});
        readonly DrawEQBlock processingBlock;
        readonly PaneProvider switchFunction;
        /// <summary>
        /// Node index sent to the block with every value change, fixed at construction from
        /// firstId.
        /// </summary>
        readonly int nodeId;

        /// <summary>
        /// The AssignerRegularity, named sortingOrder here, goes into PaneProvider's bankNumber
        /// slot and the int bankNumber into its sortingOrder slot, which matches PaneProvider's
        /// parameter types.
        /// </summary>
        public DrawEQBandIsNodeGenericFunction(string knobFunctionName, int bankNumber, AssignerRegularity sortingOrder, int numButtons, int firstId, DrawEQBlock processingBlock)
            : base(DefaultValue,false)
        {
            this.processingBlock=processingBlock;
            nodeId=firstId;
            // The legends are formatted from the label that SortTeltanex returns for firstId,
            // using the "Node" and "Node {0}" patterns.
            var legends=NodeLegendCache.GetLegends(new object[] {this.processingBlock.SortTeltanex(firstId)});

            // Unlike the Talk and Tone switches, this function has no AutoSection snapshot storage
            // and no master-slave grouping.
            SetFunctions(
                switchFunction=new PaneProvider(knobFunctionName, sortingOrder,bankNumber, numButtons, legends, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Sets only the first of the three LED states and passes null for the other two.
        /// </summary>
        public void ToggleDisk(SwitchGenericAssignerFunction.LedValue ledValue)
        {
            switchFunction.SetLedStates(ledValue,null,null);
        }

        /// <summary>
        /// Sets only the second LED state, with the first and third passed as null.
        /// </summary>
        public void DetachImage(SwitchGenericAssignerFunction.LedValue ledValue)
        {
            switchFunction.SetLedStates(null,  ledValue, null);
        }

        /// <summary>
        /// Called when the switch value changes.
        /// </summary>
        public void valuesList(ValueEventArgs value)
        {
            // Values that are not BoolValueEventArgs are dropped, so ListTemplate only ever
            // receives a boolean for this node.
            var boolValue=value as BoolValueEventArgs;
            if(boolValue==null)
                return;
            processingBlock.ListTemplate(nodeId,boolValue);
        }

        /// <summary>
        /// Left empty because changes reach the block through valuesList, which
        /// PaneProvider.AssignerAction calls.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }

    /// <summary>
    /// Real generic function used to adjust a gain in dB.
    /// </summary>
    class DrawEQBandGainSelector : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue=new RealValueEventArgs(0);
        static readonly string[] DefaultGainLegends={"Gain"};
        static readonly FormattedLegendCache GainLegendCache=new FormattedLegendCache(new[] {"Gain","Gn {0}","Gain {0}"});
        readonly DrawEQBlock processingBlock;
        readonly int nodeId;

        /// <summary>
        /// The base call fixes the range at -12 to 12 with a default of 0.
        /// </summary>
        public DrawEQBandGainSelector(string knobFunctionName, int bankNumber, AssignerRegularity sortingOrder, int numButtons, int firstId, string defaultLegend, DrawEQBlock processingBlock)
            :base(DefaultValue,-12D,12D,double.NaN,double.NaN,false)
        {
            this.processingBlock=processingBlock;
            nodeId=firstId;
            // A null or empty defaultLegend gives the plain "Gain" set. Any other text is
            // formatted into "Gain", "Gn {0}" and "Gain {0}".
            var legend=string.IsNullOrEmpty(defaultLegend) ? DefaultGainLegends : GainLegendCache.GetLegends(new object[] {defaultLegend});
            // As with the node switch, the arguments follow the parameter types of
            // AssistantDictionary. The knob is linear with resolution 1 and Independent linking,
            // and this function gets no storage or grouping.
            SetFunctions(
                new AssistantDictionary(knobFunctionName, sortingOrder, bankNumber, numButtons, DisplayAs.DisplayAsGain, legend,
                    this, false, ScaleType.Linear, 1D, DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Independent),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Called when the knob value changes.
        /// </summary>
        public void valuesList(ValueEventArgs value)
        {
            var realValue=value as RealValueEventArgs;
            if(realValue==null)
                return;
            // Real values reach TestVector together with nodeId, and other value types were
            // dropped above.
            processingBlock.TestVector(nodeId,realValue);
        }

        /// <summary>
        /// Left empty because gain changes travel through AssistantDictionary.AssignerAction into
        /// valuesList.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }

    class DrawEQTreeNode
    {
        //Order 2 band pass filter variables
        private List<BiquadPoleZero> poleZeros;
        private double gainDb;
        private double qFactor;
        private int numSections; //Band Pass filter length
        /// <summary>
        /// The 16 and 20000 initial values are overwritten by the constructor's InsertEmulator call
        /// before anything reads them.
        /// </summary>
        private double lowFrequency = 16; //Low Freq -3-dB frequency
        private double highFrequency = 20000; //High Freq -3-dB frequency
        public DrawEQTreeNode(double lowFrequency, double highFrequency, double gainDb)
        {
            // The list must exist before InsertEmulator runs, because CreatePoleZeros clears it
            // and refills it.
            poleZeros = new List<BiquadPoleZero>();
            InsertEmulator(lowFrequency, highFrequency, gainDb);
        }
        /// <summary>
        /// low side -3-dB frquency of band pass filter
        /// </summary>
        public double QuoteActivity
        {
            get { return lowFrequency; }
        }
        /// <summary>
        /// high side -3-dB frequency of band pass filter
        /// </summary>
        public double DisposeStream
        {
            get { return highFrequency; }
        }
        /// <summary>
        /// Gain in dB of band pass filter
        /// </summary>
        public double BatchBuildEmulator
        {
            get { return gainDb; }
        }
        /// <summary>
        /// Band pass filter pole-zero pairs quality factor
        /// </summary>
        public double DeployCommand
        {
            get { return qFactor; }
        }
        /// <summary>
        /// Number of band pass filters cascaded together
        /// </summary>
        public int ReplacePage
        {
            get { return numSections; }
        }

        //Get the Biquad filter coefficients
        public BiquadCoeffs UpdateStub(int index)
        {
            // index must be below ReplacePage, or the List indexer throws
            // ArgumentOutOfRangeException. The section's angles use the sample rate read during
            // the last InsertEmulator call.
            return BiquadCoeffCalculator.GetCoeffsFromPoleZero(poleZeros[index]);
        }

        public void InsertEmulator(double lowFrequency, double highFrequency, double gainDb)
        {
            this.lowFrequency = lowFrequency;
            this.highFrequency = highFrequency;
            this.gainDb = gainDb;
            // Order matters: the section count is derived from qFactor, and the pole-zeros are
            // built from both.
            CalculateQFactor();
            CalculateNumSections();
            CreatePoleZeros();
        }
        private void CalculateQFactor()
        {
            double log10=Math.Log10(2);

            // noBands is the span in octaves, log2(high/low), so 1000 to 2000 Hz gives 1. Both
            // frequencies must be positive for the logarithms to be finite.
            double noBands = Math.Log10(highFrequency/lowFrequency)/log10;
            // The gain is divided by about 6.02 dB (20*log10(2)) per octave, so 12 dB over one
            // octave gives about 1.993. Math.Abs makes boost and cut give equal values, and the
            // sign is used later only to swap poles and zeros.
            qFactor = Math.Abs(gainDb / (noBands * 20 * log10));
        }

        /// <summary>
        /// The rate is read again on every call, so a rate change takes effect only when
        /// InsertEmulator runs again.
        /// </summary>
        protected double IncreaseProject()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }
        //Determine the number of Biquad pole-zero cascaded sections
        private void CalculateNumSections()
        {
            // The odd branch applies only when qFactor % 2 is exactly 1: 1 gives 1 section and 3
            // gives 2. Otherwise 1.993 gives 2+0=2, 3.5 gives 2+1=3, and 0 (a 0 dB gain) gives
            // 2-1=1. Any qFactor below 1 yields one section, so two or more sections imply qFactor
            // of at least 1.
            if((qFactor % 2) == 1)
                numSections = 1 + (int)Math.Floor(0.5 * (qFactor - 1));
            else
                numSections = 2 + (int)Math.Floor(0.5 * (qFactor - 1));
        }
        private void CreatePoleZeros()
        {
             // Create the pole-zero for the full length of cascade
            poleZeros.Clear();
            // Every section but the last holds two pole-zero pairs from CalculatePeqPoleZero, and
            // the last holds one pair from CalculateLastPoleZero.
            for (int i = 0; i < numSections;i++ )
            {
                poleZeros.Add(new BiquadPoleZero());
                if (i < numSections - 1)
                {
                    poleZeros[i].NumPoleZeroPairs = 2;
                    double[] zerovalues = CalculatePeqPoleZero(lowFrequency, qFactor, i);
                    double[] polevalues = CalculatePeqPoleZero(highFrequency, qFactor, i);
                    // A boost places the zeros at the low edge and the poles at the high edge. A
                    // cut swaps them, which inverts the section's response.
                    if (gainDb >=0)
                    {
                        poleZeros[i].ZeroOmega = zerovalues[0];
                        poleZeros[i].ZeroTheta = zerovalues[1];
                        poleZeros[i].PoleOmega = polevalues[0];
                        poleZeros[i].PoleTheta = polevalues[1];
                    }
                       else
                    {
                        poleZeros[i].ZeroOmega = polevalues[0];
                        poleZeros[i].ZeroTheta = polevalues[1];
                        poleZeros[i].PoleOmega = zerovalues[0];
                        poleZeros[i].PoleTheta = zerovalues[1];
                    }
                }
                else if (i == numSections - 1)
                {
                    poleZeros[i].NumPoleZeroPairs = 1;
                    double[] values = CalculateLastPoleZero();
                     if (gainDb >= 0)
                     {
                         poleZeros[i].ZeroOmega = values[0];
                        poleZeros[i].PoleOmega = values[1];
                     }
                    else
                    {
                        poleZeros[i].ZeroOmega = values[1];
                        poleZeros[i].PoleOmega = values[0];
                    }
                    // Both angles of the last section are pi whatever the gain sign, and only its
                    // omega values are swapped.
                    poleZeros[i].ZeroTheta = Math.PI;
                    poleZeros[i].PoleTheta = Math.PI;
                }
                else // Should not come here
                {
                    poleZeros[i].SetFlat();
                }
            }
        }
        //Create a standard peq pole-zero
        private double[] CalculatePeqPoleZero(double frequency, double quality, int filternum)
        {
            double[] result = new double[2];
            // op1 is 2*pi*frequency over the sample rate. The section angles are spread across the
            // range from pi/2+op1 to 3*pi/2-op1.
            double op1 = 2 * Math.PI * frequency / IncreaseProject();
            double op2 = 2 * op1;
            double steptheta;
            double floorquality = Math.Floor(quality);
            double ceilquality = Math.Ceiling(quality);
            // This method is only reached with two or more sections, so quality is at least 1 and
            // floorquality is never 0.
            double flstep = (Math.PI - op2) / (floorquality);
            double clstep = (Math.PI - op2) / (ceilquality);
            double start = Math.PI / 2 + op1;
            double flstart = (start + (filternum + 0.5) * flstep);
            double clstart = (start + (filternum + 0.5) * clstep);
            // Filter i sits at the middle of its step, and theta blends the floor and ceiling step
            // positions by the fractional part of quality. At 48000 Hz with 1000 Hz, quality 1.993
            // and filter 0: op1≈0.1309, flstart=pi, clstart≈2.422, theta≈2.427.
            steptheta = flstart + (clstart - flstart) * (quality - floorquality);
            result[0] = op1;
            result[1] = steptheta;

            return result;
        }

        private double[] CalculateLastPoleZero()
        {
            double[] result = new double[2];
            // For qFactor 1.993 this gives 0.5*0.007 = 0.0035, plus 0.5 because 1.993 % 2 is at
            // least 1, so 0.5035. For qFactor 0 it gives 0.5.
            double polepart = 0.5*(1-(qFactor - Math.Floor(qFactor)));
            if ( (qFactor % 2) >=1)
            {
                polepart = polepart + 0.5;
            }
            // The zero and pole are geometric blends of the two edges. For 1000 to 2000 Hz with
            // 0.5035, the zero is about 1418 Hz and the pole about 1411 Hz. With 0.5 both land on
            // sqrt(low*high), so a 0 dB band has a coincident pole and zero.
            double zerofreq = Math.Pow(10, (1-polepart) * (Math.Log10(lowFrequency)) + (polepart) * (Math.Log10(highFrequency)));
            double polefreq = Math.Pow(10, (polepart) * (Math.Log10(lowFrequency)) + (1 - polepart) * (Math.Log10(highFrequency)));
            result[0] = 2 * Math.PI * zerofreq / IncreaseProject();
            result[1] = 2 * Math.PI * polefreq / IncreaseProject();
            return result;
        }

    }

    /// <summary>
    /// Knob assigner function that passes its value changes on to a <see cref="DrawEQBandGainSelector"/>.
    /// </summary>
    class AssistantDictionary : KnobGenericAssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantDictionary"/> class.
        /// </summary>
        public AssistantDictionary(string knobFunctionName, AssignerRegularity bankNumber, int sortingOrder, int numButtons,
            DisplayAs displayAs, string[] defaultLegends, DrawEQBandGainSelector master,
            bool reverseSense = false, ScaleType scale = ScaleType.Linear,
            double resolution = 1.0, DisplayUnits units = DisplayUnits.DisplayUnitsUnknown,
            LinkBehaviour linkType = LinkBehaviour.Offset)
            :base(knobFunctionName, bankNumber,sortingOrder,numButtons,displayAs,defaultLegends,master,reverseSense,scale,double.NaN,double.NaN,resolution,units,linkType)
        {}

        /// <summary>
        /// Gets the gain function.
        /// </summary>
        public DrawEQBandGainSelector SplitConnection
        {
            // Null when the owner is not a DrawEQBandGainSelector, and AssignerAction then
            // forwards nothing.
            get { return GenericFunction as DrawEQBandGainSelector; }
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var ret = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            // Only actions that the base did not ignore are forwarded, in the same way as
            // PaneProvider.
            if (!ignoreAction && SplitConnection != null)
                SplitConnection.valuesList(ret);
            return ret;
        }
    }
    /// <summary>
    /// Output gain knob from -12 to 12 with offset linking, offset snapshot storage on AutoSection
    /// and relative master-slave grouping. Unlike the per-node gain, it reaches the block through
    /// UpdateHardware.
    /// </summary>
    class DrawEQGainSelector : RealGenericFunction
    {
        static RealValueEventArgs DefaultValue=new RealValueEventArgs(0);
        readonly DrawEQBlock processingBlock;
        public DrawEQGainSelector(string knobFunctionName, int bankNumber, AssignerRegularity sortingOrder, int numButtons, DrawEQBlock processingBlock)
            :base(DefaultValue,-12D,12D,double.NaN,double.NaN,false)
        {
            this.processingBlock=processingBlock;

            SetFunctions(
                new KnobGenericAssignerFunction(knobFunctionName,sortingOrder,bankNumber,numButtons,DisplayAs.DisplayAsGain,
                    PRIRORA.DisplayUtils.StandardLegends.FxOutputGainLegends, this, false, ScaleType.Linear, double.NaN,
                    double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Offset),
                new OffsetRealSnapshotStorageGenericStorage(this, processingBlock.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The current value is logged at Verbose level before DisposeMemory, which is called
            // with no argument.
            DrawEQBlock.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "DrawEQOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.DisposeMemory();
        }
    }
}
