/*
 * Holds the per-channel controls of a dynamics and dynamic-EQ block, plus a filter designer.
 * PackageQueue builds a chain of biquad pole/zero sections whose response rises or falls by
 * maxGain between two frequencies. It uses the sample rate read from the system settings. The
 * other classes are knobs and switches, each set up with a range, a default, display legends,
 * snapshot storage and grouping. When a value changes, each control's UpdateHardware passes its
 * zero-based channel index to one method of a shared CommandDictionary, or asks a DialogDictionary
 * to act. ImageCollection and ConfigInfo select an EQ type within an intercancelling set, and
 * ConnectionContext allocates and frees the Dynamics1 DSP processes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.Extensions;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using AudioUtilsLib = PRIRORA.AudioServer.AudioUtilsLib;


namespace AudioServer
{
       /// <summary>
       /// Designs a slope filter: the total change of maxGain dB between startFrequency and
       /// endFrequency is split across second-order pole/zero sections plus one closing first-order
       /// section.
       /// </summary>
       class PackageQueue
        {

            /// <summary>
            /// One entry per section, rebuilt from scratch by every CloneView call.
            /// </summary>
            private  List<BiquadPoleZero> sections;
            /// <summary>
            /// These initial values are always overwritten, because the constructor calls
            /// CloneView.
            /// </summary>
            private double startFrequency = 16.0;
            private double endFrequency = 20000.0;
            private double maxGain;
            private double filterOrder;
            private int sectionCount;

            /// <summary>
            /// The list must exist before CloneView runs, since BuildSections clears it and fills
            /// it.
            /// </summary>
            public PackageQueue( double startFrequency, double endFrequency,  double maxGain )
            {
                    sections = new List<BiquadPoleZero>();
                    CloneView(startFrequency, endFrequency, maxGain);
            }

            public double ChangeVector { get { return startFrequency; } }

            public double DeleteStub { get { return endFrequency; } }

            public double ClosePartition { get { return maxGain; } }

            public double IncreasePlugin { get { return filterOrder; } }

            public int ClearView { get { return sectionCount; } }

            /// <summary>
            /// Converts the stored pole/zero description of one section into coefficients. The
            /// index must be below ClearView (sectionCount), or the list indexer throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public BiquadCoeffs ClearStore(int index)
            {
                return BiquadCoeffCalculator.GetCoeffsFromPoleZero( sections[index] );
            }

            /// <summary>
            /// The three steps must run in this order: the section count depends on filterOrder,
            /// and the sections depend on both.
            /// </summary>
            public void CloneView(double startFrequency, double endFrequency, double maxGain)
            {
                    this.startFrequency = startFrequency;
                    this.endFrequency = endFrequency;
                    this.maxGain = maxGain;

                    CalculateFilterOrder();
                    CalculateSectionCount();
                    BuildSections();
            }


            /// <summary>
            /// Find the filter order needed given the desired maximum attenuation (db) 
            /// that the filter will produce.
            /// 
            /// num_of_sections * 2 * log10 (w2/w1) * 20 = maxDb
            /// 
            /// where the number of sections refers to the number of 2nd order filter sections, or N/2.
            /// w1 is the starting frequency, w2 the end frequency.
            /// </summary>

            private void CalculateFilterOrder ()
            {
                double n;

                double log2 = Math.Log10 ( 2 );
                // n is the span in octaves (log2 of end/start). For example, 100 Hz to 1600 Hz
                // gives n = 4.
                n = Math.Log10 ( endFrequency / startFrequency ) / log2;

                // Each order contributes about 6.02 dB per octave (20·log10 2). So 100 to 1600 Hz
                // with maxGain 48 gives 48 / (4 · 6.02) ≈ 1.99. Abs keeps the order positive, and
                // the sign of maxGain is applied later by swapping poles and zeros.
                filterOrder = Math.Abs( maxGain / (n * 20 * log2) );
            }


            protected double SelectQueue ()
            {
                // Read on every call, so sections built after a sample-rate change use the new
                // rate.
                return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
            }


            private void CalculateSectionCount ()
            {
                // Only an exactly odd integer order matches this test, for example 3.0, which
                // gives 1 + 1 = 2 sections. Fractional orders take the other branch.
                if ( (filterOrder % 2).Equals(1.0) )
                {
                    sectionCount = 1 + (int) Math.Floor( 0.5 * (filterOrder - 1) );
                }
                else
                {
                    // For example, order 4 gives 2 + floor(1.5) = 3 sections. Order 2.5 gives 2 +
                    // floor(0.75) = 2, and order 0.5 gives 2 + floor(-0.25) = 1, which is just the
                    // first-order section.
                    sectionCount = 2 + (int) Math.Floor( 0.5 * (filterOrder - 1) );
                }
            }

            private void BuildSections()
            {
                sections.Clear();
                for (int j = 0; j < sectionCount; j++)
                {
                    sections.Add ( new BiquadPoleZero() );
                    // Every section except the last is second-order, with two pole/zero pairs.
                    if (j < sectionCount - 1)
                    {
                        sections[j].NumPoleZeroPairs = 2;

                        double[]       startParams = GetSectionParams(startFrequency, filterOrder, j);
                        double[]       endParams = GetSectionParams(endFrequency, filterOrder, j);

                        // For a positive or zero gain, the zeros sit at the start frequency and
                        // the poles at the end frequency. A negative gain swaps them, which
                        // mirrors the slope.
                        if (maxGain >= 0)
                        {
                            sections[j].ZeroOmega = startParams[0];
                            sections[j].ZeroTheta = startParams[1];
                            sections[j].PoleOmega = endParams[0];
                            sections[j].PoleTheta = endParams[1];
                        }
                        else
                        {
                            sections[j].ZeroOmega = endParams[0];
                            sections[j].ZeroTheta = endParams[1];
                            sections[j].PoleOmega = startParams[0];
                            sections[j].PoleTheta = startParams[1];
                        }
                    }

                    else if (j == sectionCount - 1)
                    {
                        // The last section is first-order: one real pole and one zero, placed on
                        // the negative real axis by the angle π below.
                        sections[j].NumPoleZeroPairs = 1;

                        double[]       res = GetFirstOrderParams();

                        if (maxGain >= 0)
                        {
                            sections[j].ZeroOmega = res[0];
                            sections[j].PoleOmega = res[1];
                        }
                        else
                        {
                            sections[j].ZeroOmega = res[1];
                            sections[j].PoleOmega = res[0];
                        }

                        sections[j].ZeroTheta = Math.PI;
                        sections[j].PoleTheta = Math.PI;
                    }
                    else
                    {
                        sections[j].SetFlat();
                    }
                }
            }

            /// <summary>
            /// Returns {omega, theta} for one section. Omega is the frequency normalized to radians
            /// per sample. Theta is the section's pole or zero angle, spread evenly from π/2+ω to
            /// 3π/2−ω, with each section at the center of its slot.
            /// </summary>
            private double[] GetSectionParams(double frequency, double order, int section)
            {
            double[]       result = new double[2];
            double   omega, theta;
            double   floorOrder   = Math.Floor(order);
            double   ceilOrder  = Math.Ceiling(order);
            omega = ((double)2.0 * Math.PI * frequency ) / SelectQueue();
            double   twoOmega = 2 * omega;
            double   thetaFloor;  
            double   thetaCeil;  
            // The step divides the span π−2ω into one slot per order. Both the floor and the
            // ceiling of a fractional order are evaluated so the result can be blended.
            double   stepFloor = (Math.PI - twoOmega) / floorOrder; 
            double   stepCeil = (Math.PI - twoOmega) / ceilOrder; 
            double   baseTheta = Math.PI/2 + omega;
            // For example, with order 2, section 0 and ω near 0, the step is π/2 and theta is π/2
            // + 0.5·π/2 = 3π/4.
            thetaFloor = baseTheta + (section + 0.5) * stepFloor;
            thetaCeil = baseTheta + (section + 0.5) * stepCeil;
            // Linear blend by the fractional part of the order. For an integer order, floor equals
            // ceiling and theta equals thetaFloor.
            theta = thetaFloor + (thetaCeil - thetaFloor) * (order - floorOrder); 
            result[0] =  omega;
            result[1] =  theta; 
            return result;
            }


            /// <summary>
            /// Returns {zero omega, pole omega} for the closing first-order section. Both
            /// frequencies are placed on a log scale between start and end according to the
            /// fractional part of filterOrder.
            /// </summary>
            private  double[] GetFirstOrderParams()
            {
                double[]   result = new double[2];
                double   weight;
                double   zeroFrequency;  
                double   poleFrequency, zeroOmega;
                // The weight starts at half of one minus the fractional part, and gets another 0.5
                // when order mod 2 is at least 1. For order 2.5: frac 0.5 gives 0.25, and 2.5 mod
                // 2 = 0.5, so the weight stays 0.25. For order 2.0 the weight is 0.5, and zero and
                // pole coincide.
                weight    = 0.5 * (double)(1.0 - (filterOrder - Math.Floor(filterOrder)));
                if (filterOrder % 2 >= 1.0)
                    weight    += 0.5;
                // Geometric interpolation: start^(1−w)·end^w. With 100 to 1600 Hz and w = 0.25,
                // the zero lands at 200 Hz and the pole at 800 Hz.
                zeroFrequency       =  Math.Pow(10.0, (1.0 - weight) * Math.Log10(startFrequency) + weight * Math.Log10(endFrequency));
                poleFrequency      =  Math.Pow(10.0, weight * Math.Log10(startFrequency) + (1.0 - weight) * Math.Log10(endFrequency));
                zeroOmega       =  2 * Math.PI * zeroFrequency / SelectQueue();
                // Reuses poleFrequency to hold the pole's normalized angular frequency.
                poleFrequency     =  2 * Math.PI * poleFrequency / SelectQueue();
                result[0] =  zeroOmega;
                result[1] =  poleFrequency;
                return result;
            }


        }


    /// <summary>
    /// Frequency knob limited to 20–20000 Hz with a log scale. It uses the Factor storage and
    /// grouping variants, where the other knobs here use the Offset ones.
    /// </summary>
    class DiskFactory : RealGenericFunction
    {
        public DiskFactory(string name, AssignerRegularity regularity, int group, int channel, double initialValue, CommandDictionary commands, double stepFactor = 1)
            : base(new RealValueEventArgs(initialValue), 20, 20000, double.NaN, double.NaN, false )
        {
            this.commands = commands;
            // Channels arrive one-based, and the command methods take a zero-based index.
            channelIndex = channel - 1;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, group, channel, DisplayAs.EqFreq, StandardLegends.EQFreqLegends, this, false, ScaleType.Log, double.NaN, double.NaN, stepFactor),
                         new FactorRealSnapshotStorageGenericStorage(this, commands.AutoSection ),
                         new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            commands.ReduceDisk(channelIndex);
        }
        private readonly int channelIndex;
        private readonly CommandDictionary commands;
    }

    class AddinScope : BitmapConverter
    {
        public AddinScope(string name, AssignerRegularity regularity, int group, int channel) : base(name, regularity, group, channel, 1)
        {
        }

        /// <summary>
        /// Computes one biquad for the chosen EQ type and hands it on as section 0, with the
        /// frequency and the update flag.
        /// </summary>
        public void FreeAssistant(DynamicEqProcess.EqType eqType, double frequency, double q, double gain, bool update = true)
        {
            BiquadCoeffs coeffs;
            if (eqType == DynamicEqProcess.EqType.LoPass)
            {
                double w0 = 2 * Math.PI * frequency / SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();

                // div is 10^(gain/40), the square root of the linear gain. At w0 the response
                // reaches div², which is the full gain in dB.
                double div = Math.Pow(10.0, gain / 40.0);

                double cosw0 = Math.Cos(w0);

                double alpha = Math.Sin(w0) / (2 * q);

                // k1 scales the numerator bandwidth term and k2 the denominator's. With gain 0,
                // div is 1, so numerator and denominator match and the result is unity. With gain
                // 6, div ≈ 1.41.
                double k1 = alpha * div;
                double k2 = alpha / div;
                double a0 = 1 + k1;
                double a1 = -2 * cosw0;
                double a2 = 1 - k1;
                double b0p1 = 1 + k2;
                double b1 = a1;
                double b2 = 1 - k2;

                // The numerator feedforward terms are normalized by their own leading term a0. The
                // denominator terms are negated and normalized by b0p1, and a0/b0p1 carries the
                // overall scale.
                coeffs = new BiquadCoeffs(a1 / a0, a2 / a0, -b1 / b0p1, -b2 / b0p1, a0 / b0p1);
            }
            else
            {
                // Shelf maps to a low shelf, and every other non-LoPass type maps to a high shelf.
                coeffs = BiquadCoeffCalculator.GetCoeffs(new BiquadParams((eqType == DynamicEqProcess.EqType.Shelf ? BiquadMode.LoShelf : BiquadMode.HiShelf), frequency, gain, q));
            }
            SearchAssembly(0, coeffs, frequency, update);
        }
    }


    /// <summary>
    /// Q knob with a range of 0.4–10.4, stored and grouped as offsets.
    /// </summary>
    class BitmapService : RealGenericFunction
    {
        public BitmapService(string name, AssignerRegularity regularity, int group, int channel, double initialValue, CommandDictionary commands)
            : base(new RealValueEventArgs(initialValue), 0.4, 10.4, double.NaN, double.NaN, false )
        {
            this.commands = commands;
            channelIndex = channel - 1;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, group, channel, DisplayAs.EqQ, StandardLegends.EQQLegends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, commands.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Narrows the grouped range to 0.4..maxQ, so the upper Q limit can follow the selected EQ
        /// type while the lower bound stays fixed.
        /// </summary>
        public void SaveTreeNode( double maxQ )
        {
            SetGroupedMinMax(activeLog, maxQ);
        }

        protected override void UpdateHardware()
        {
            commands.DeployView(channelIndex);
        }

        private readonly int channelIndex;
        private readonly CommandDictionary commands;
        public const double activeLog = 0.4;
        public const double outputInitialized = 10.4;
    }


    /// <summary>
    /// Release-time knob limited to 10–1200, with a default of 100, on a linear scale.
    /// </summary>
    class QueueAttribute : RealGenericFunction
    {
        public QueueAttribute(string name, AssignerRegularity regularity, int group, int channel, CommandDictionary commands)
            : base(defaultValue, 10, 1200, double.NaN, double.NaN, false )
        {
            this.commands = commands;
            channelIndex = channel - 1;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, group, channel, DisplayAs.DynamicsRelease , StandardLegends.DynReleaseLegends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, commands.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }


        protected override void UpdateHardware()
        {
            commands.ReduceDeployment(channelIndex);
        }

        /// <summary>
        /// Shared by all instances; it only supplies the initial value passed to the base
        /// constructor.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0);
        private readonly int channelIndex;
        private readonly CommandDictionary commands;
    }


    /// <summary>
    /// Gain knob limited to ±12 dB, with a default of 0 dB and the single legend "Gain".
    /// </summary>
    class QueueToken : RealGenericFunction
    {

        public QueueToken(string name, AssignerRegularity regularity, int group, int channel, CommandDictionary commands)
            : base(defaultValue, -12.0, 12.0, double.NaN, double.NaN, false )
        {
            this.commands = commands;
            channelIndex = channel - 1;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, group, channel, DisplayAs.dB1, gainLegends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, commands.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }


        protected override void UpdateHardware()
        {
            commands.SearchProcess(channelIndex);
        }

        private static readonly string[] gainLegends = { "Gain" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        private readonly int channelIndex;
        private readonly CommandDictionary commands;
    }

    /// <summary>
    /// Threshold knob limited to −48..0 dB, with a default of 0 dB.
    /// </summary>
    class DomainSerializer : RealGenericFunction
    {
        public DomainSerializer(string name, AssignerRegularity regularity, int group, int channel, CommandDictionary commands)
            : base(defaultValue, -48.0, 0.0, double.NaN, double.NaN, false )
        {
            this.commands = commands;
            channelIndex = channel - 1;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, group, channel, DisplayAs.dB1, StandardLegends.DynThresholdLegends, this),
                         new OffsetRealSnapshotStorageGenericStorage(this, commands.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }


        protected override void UpdateHardware()
        {
            commands.EnableAspect(channelIndex);
        }

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        private readonly int channelIndex;
        private readonly CommandDictionary commands;
    }

    /// <summary>
    /// One member of a set of mutually cancelling switches; each member carries the ConfigInfo of
    /// one EQ type.
    /// </summary>
    class ImageCollection : IntercancellingBoolGenericFunction
    {
        public ImageCollection(string name, AssignerRegularity regularity, int group, int channel, bool isDefault, ConfigInfo config, CommandDictionary commands, IntercancelSet intercancelSet)
            : base(intercancelSet, new BoolValueEventArgs(isDefault))
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, group, channel, config.JoinCommand, this ),
                         new SnapshotStorageGenericStorage(this, commands.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
            // Only the member created with isDefault registers as the set's default.
            if (isDefault)
                intercancelSet.SetDefaultFunction(this);
            this.commands = commands;
            this.config = config;
            channelIndex = channel - 1;

        }

        protected override void UpdateHardware()
        {   
            // Only the member that turns on sends its config. Turning a member off sends nothing,
            // so the hardware keeps the last selected type until another member is switched on.
            if (CurrentBoolValue.BoolValue)
            {
                commands.CleanSymbol(channelIndex, config);
            }
        }
        private readonly CommandDictionary commands;
        private readonly ConfigInfo config;
        private readonly int channelIndex;
    }

    class ConfigInfo
    {
        private string[] legends;

        public string TypeName { get { return typeName; } }
        public string ShortTypeName { get { return shortTypeName; } }
        public DynamicEqProcess.EqType DspEqType { get { return dspEqType; } }
        public double MaxQ { get { return maxQ; } }

        /// <summary>
        /// Built on first use and cached. Every caller gets the same array instance, so changing an
        /// element changes it for all callers.
        /// </summary>
        public string[] JoinCommand
        {
            get
            {
                if (legends == null)
                {
                    legends = new[] { ShortTypeName, TypeName };
                }

                return legends;
            }
        }

        public ConfigInfo(string typeName, string shortTypeName, DynamicEqProcess.EqType dspEqType, double maxQ)
        {
            this.typeName = typeName;
            this.shortTypeName = shortTypeName;
            this.dspEqType = dspEqType;
            this.maxQ = maxQ;
        }

        private readonly string typeName;
        private readonly string shortTypeName;
        private readonly DynamicEqProcess.EqType dspEqType;
        private readonly double maxQ;
    }

    /// <summary>
    /// Switch that is off by default, labelled with the external-sidechain legends.
    /// </summary>
    class PackageTree : BoolGenericFunction
    {
        public PackageTree(string name, AssignerRegularity regularity, int group, int channel, CommandDictionary commands)
            : base(defaultValue, false )
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, group, channel , StandardLegends.ExtSidechainLegends , this ),
                         new SnapshotStorageGenericStorage(this, commands.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));

            this.commands = commands;

        }


        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private readonly CommandDictionary commands;


        protected override void UpdateHardware()
        {
            // Logs every hardware update together with the current value, at verbose level,
            // through the shared CommandDictionary trace source.
            CommandDictionary.Trace.TraceEvent(TraceEventType.Verbose, 0, "DynamicEQUseExternalKeyFunction: Update Hardware called with value {0}", (object) CurrentBoolValue);
            commands.BuildClient();
        }
    }

    /// <summary>
    /// Dynamics block named "Dynamics1". Both line tables are static, so every instance shares the
    /// same pair.
    /// </summary>
    class ConnectionContext : DialogDictionary
    {
        public ConnectionContext(AssignerRegularity regularity, int channel, AutoSection autoSection, bool enabled
            ) : base("Dynamics1", regularity, channel, autoSection, enabled, primaryTable, secondaryTable, 0)
        {
        }

        protected override PRIRORA.Severity.SeverityTraceSource ClearPlugin()
        {
            return trace;
        }

        protected override DynamicsProcess CleanDatabase()
        {
            // Takes a process from the DSP engine's Dynamics1 allocator, and UpdateDirectory gives
            // it back.
            return AudioUtilsLib.DspEngine.AddCommand.Dynamics1.Allocate();
        }

        protected override void UpdateDirectory( DynamicsProcess process )
        {
            // Only Dynamics1Process instances are returned to the allocator. Any other type is
            // logged as an error and is not freed.
            if (process is Dynamics1Process)
                AudioUtilsLib.DspEngine.AddCommand.Dynamics1.Free(process as Dynamics1Process);
            else
                trace.TraceEvent( TraceEventType.Error, 0, "Unexpected DynamicsProcess type");
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("Dynamics1");
        private static readonly LineTable primaryTable = new LineTable();
        private static readonly LineTable secondaryTable = new LineTable();
    }


    /// <summary>
    /// Hold-time knob limited to 0–1000, with a default of 0, on a log scale. It notifies the
    /// dynamics block instead of a command dictionary.
    /// </summary>
    class NetworkDictionary : RealGenericFunction
    {
        public const double urlHeader = 0.0;
        public const double keywordsDisposed = 1000.0;

        public NetworkDictionary(string name, AssignerRegularity regularity, int group, int channel, DialogDictionary dynamics)
            : base(defaultValue, urlHeader, keywordsDisposed, 1, double.NaN , false)
        {
            this.dynamics = dynamics;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, group, channel, DisplayAs.DynamicsRelease , StandardLegends.DynHoldLegends, this, false, ScaleType.Log),
                         new OffsetRealSnapshotStorageGenericStorage(this, this.dynamics.AutoSection ),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(urlHeader);
        private readonly DialogDictionary dynamics;


        protected override void UpdateHardware()
        {
            dynamics.ResolveLine();
        }
    }

    /// <summary>
    /// Release knob limited to 10–1200, with a default of 100, on a log scale. Changes are
    /// forwarded through the dynamics block's ClearQueue.
    /// </summary>
    class MenuScope : RealGenericFunction
    {
        public MenuScope(string name, AssignerRegularity regularity, int group, int channel, DialogDictionary dynamics)
            : base(defaultValue, 10 , 1200, double.NaN , double.NaN , false)
        {
            this.dynamics = dynamics;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, group, channel, DisplayAs.DynamicsRelease , StandardLegends.DynReleaseLegends, this, false, ScaleType.Log),
                         new OffsetRealSnapshotStorageGenericStorage(this, this.dynamics.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100 );
        private readonly DialogDictionary dynamics;


        protected override void UpdateHardware()
        {
            dynamics.ClearQueue();
        }
    }

    /// <summary>
    /// Adds only the hardware step to VectorSettings: each update calls ChangeTeltanex on the
    /// parent block.
    /// </summary>
    class DeploymentAttribute : VectorSettings
    {
        public DeploymentAttribute(string name, AssignerRegularity regularity, int group, int channel, DialogDictionary dynamics)
            : base(name, regularity, group, channel, dynamics )
        {
        }

        protected override void UpdateHardware()
        {
            ParentBlock.ChangeTeltanex();
        }
    }
}
