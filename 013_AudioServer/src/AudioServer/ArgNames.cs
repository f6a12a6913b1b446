using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// This function controls the makeup gain of the multiband compressor/limiter.
    /// </summary>
    /// <remarks>
    /// <para>This function is static.</para>
    /// </remarks>
    /// <property_information type = "dspio" reset = "0.0dB" range = "[-6.0dB, +36.0dB]" resolution = "0.5dB" taper = "linear" unit = "dB" post_fader="true">
    /// </property_information>
    internal class MultiBandCompMakeUpFunction : RealGenericFunction
    {
        /// <summary>
        /// The reset value is 0.0 dB, which lies inside the -6.0 to 36.0 dB range given to the base
        /// constructor.
        /// </summary>
        private static readonly RealValueEventArgs FunctionResetValue = new RealValueEventArgs(0.0);

        private OutlineHelper driver;

        /// <summary>
        /// This is the subprocessor index passed to every driver call, so each instance controls
        /// one band.
        /// </summary>
        private int band;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="n">External name of this function.</param>
        /// <param name="r">Return channel identifier.</param>
        /// <param name="s">Data location.</param>
        /// <param name="c">Processor channel that this function will interact with.</param>
        /// <param name="i">Subprocessor index.</param>
        /// <param name="m">Multiband compressor driver.</param>
        public MultiBandCompMakeUpFunction(string n, int r, AssignerRegularity s, int c, int i, OutlineHelper m)
            // Reset value is 0.0 dB.
            // Range from -6.0 dB to 36.0 dB.
            // No user resolutions or return resolution callback.
            // Zero threshold is disabled.
            : base(FunctionResetValue, -6.0, 36.0, double.NaN, double.NaN, false)
        {
            // The driver and band are stored before SetFunctions. If the helper objects built
            // there call back into UpdateHardware, the fields are already valid.
            driver = m;
            band = i;
            SetFunctions(new KnobGenericAssignerFunction(         // Name of this function.
                                                         n,       // Data location.
                                                         s,       // Return channel identifier.
                                                         r,       // Processor channel that this function will interact with.
                                                         c,       // How to display the unit.
                                                         DisplayAs.DisplayAsGain,
                                                         PRIRORA.DisplayUtils.StandardLegends.DynMakeUpGainLegends,

                                                         // Underlying custom function.
                                                         this,    // Unlatch the function if there is a unit change.
                                                         false,   // Do not display the unit in the legend.
                                                         ScaleType.Linear, // Offset value to apply to the display.
                                                         double.NaN,
                                                         double.NaN,
                                                         1.0,            // No display values are scaled.
                                                         DisplayUnits.DisplayUnitsUnknown, // No map table.
                                                         KnobGenericAssignerFunction.LinkBehaviour.Independent,  // No fixed point digits for legend.
                                                         false,             // Scribble strip is not picked when faders are assigned.
                                                         false,             // Canonical resolution value.
                                                         1.0),
                       new OffsetRealSnapshotStorageGenericStorage(this, m.AutoSection),
                       new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        /// <summary>
        /// Invoked when new hardware values are needed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The trace is Verbose only. It records the band and the value just before it is
            // handed to the driver.
            OutlineHelper.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                                       0,
                                                       "MultiBandCompMakeUpFunction: UpdateHardware(m_band={0}) called with value {1}",
                                                       band,
                                                       CurrentRealValue);
            // Makeup changes for a band reach the driver through this call, keyed by band. The
            // value is traced above but not passed in.
            driver.JoinTemplate(band);
        }
    }

    /// <summary>
    /// This class is used to control the maximum gain reduction of the multiband compressor/limiter.
    /// </summary>
    /// <remarks>
    /// <para>This function is static.</para>
    /// </remarks>
    internal class MultiBandCompMaxGRFunction : RealGenericFunction
    {
        /// <summary>
        /// The reset value is 20.0 dB, which is the bottom of the 20.0 to 60.0 dB range, so a reset
        /// goes to the lowest maximum gain reduction.
        /// </summary>
        private static readonly RealValueEventArgs FunctionResetValue = new RealValueEventArgs(20.0);

        private OutlineHelper driver;

        private int band;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">External name of this function.</param>
        /// <param name="returnChannel">Return channel identifier.</param>
        /// <param name="dataLocation">Data location.</param>
        /// <param name="channel">Processor channel that this function will interact with.</param>
        /// <param name="bandIndex">Subprocessor index.</param>
        /// <param name="compressorDriver">Multiband compressor driver.</param>
        public MultiBandCompMaxGRFunction(string name,
                                   int returnChannel,
                                   AssignerRegularity dataLocation,
                                   int channel,
                                   int bandIndex,
                                   OutlineHelper compressorDriver)
                // Range from 20.0 dB to 60.0 dB.
                // No user resolutions or return resolution callback.
                // Zero threshold is disabled.
            : base(FunctionResetValue, 20.0, 60.0, double.NaN, double.NaN, false)
        {
            // The max GR legends are given inline here rather than taken from the StandardLegends
            // set.
            SetFunctions(new KnobGenericAssignerFunction(    // Name of this function.
                                                         name,  // Data location.
                                                         dataLocation,  // Return channel identifier.
                                                         returnChannel,  // Processor channel that this function will interact with.
                                                         channel,  // How to display the unit.
                                                         DisplayAs.DisplayAsGain,
                                                         new[] { "MxGR", "Max GR" },

                                                         // Underlying custom function.
                                                         this,   // Unlatch the function if there is a unit change.
                                                         false,  // Do not display the unit in the legend.
                                                         ScaleType.Linear, // Offset value to apply to the display.
                                                         double.NaN,
                                                         double.NaN,
                                                         1.0,            // No display values are scaled.
                                                         DisplayUnits.DisplayUnitsUnknown, // No map table.
                                                         KnobGenericAssignerFunction.LinkBehaviour.Independent,  // No fixed point digits for legend.
                                                         false,             // Scribble strip is not picked when faders are assigned.
                                                         false,             // Canonical resolution value.
                                                         1.0),
                       new OffsetRealSnapshotStorageGenericStorage(this, compressorDriver.AutoSection),
                       new OffsetRelativeMasterSlaveGenericGrouping(this, null));
            // The driver and band are assigned only after SetFunctions. The makeup, attack and
            // knee functions assign them first. Keep that in mind if SetFunctions can trigger
            // UpdateHardware, because driver would still be null at that point.
            driver = compressorDriver;
            band = bandIndex;
        }

        /// <summary>
        /// Invoked when new hardware values are needed.
        /// </summary>
        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                                       0,
                                                       "MultiBandCompMaxGRFunction: UpdateHardware(m_band={0}) called with value {1}",
                                                       band, CurrentRealValue);
            // Max GR changes for a band are sent through this driver call for that band only.
            // Other bands are not touched.
            driver.InsertSolution(band);
        }
    }

    /// <summary>
    /// This is the knob function for the attack time of one band, in milliseconds, on a logarithmic
    /// scale.
    /// </summary>
    internal class MultiBandCompAttackFunction : RealGenericFunction
    {
        /// <summary>
        /// The reset value is 10.0 ms, inside the 0.5 to 100.0 ms range.
        /// </summary>
        private static readonly RealValueEventArgs FunctionResetValue = new RealValueEventArgs(10.0);

        private OutlineHelper driver;

        private int band;

        public MultiBandCompAttackFunction(string name,
                                           int returnChannel,
                                           AssignerRegularity dataLocation,
                                           int channel,
                                           int bandIndex,
                                           OutlineHelper compressorDriver) // Range from 0.5 ms to 100.0 ms.
                                                                       // The control is logarithmic and the transfer characteristic is flat shaped.
                                                                       // No user resolutions or return resolution callback.
                                                                       // Zero threshold is disabled.
            : base(FunctionResetValue, 0.5, 100.0, double.NaN, double.NaN, false)
        {
            // The fields are set before SetFunctions, in the same order as the makeup function.
            driver = compressorDriver;
            band = bandIndex;
            SetFunctions(new KnobGenericAssignerFunction(         // Name of this function.
                                                         name,       // Data location.
                                                         dataLocation,       // Return channel identifier.
                                                         returnChannel,       // Processor channel that this function will interact with.
                                                         channel,       // How to display the unit.
                                                         DisplayAs.DisplayAsTime,
                                                         PRIRORA.DisplayUtils.StandardLegends.DynAttackLegends,

                                                         // Underlying custom function.
                                                         this,    // Unlatch the function if there is a unit change.
                                                         false,   // Do not display the unit in the legend.
                                                         ScaleType.Logarithmic, // Offset value to apply to the display.
                                                         double.NaN,
                                                         double.NaN,
                                                         1.0,            // No display values are scaled.
                                                         DisplayUnits.DisplayUnitsUnknown, // No map table.
                                                         KnobGenericAssignerFunction.LinkBehaviour.Independent,  // No fixed point digits for legend.
                                                         false,             // Scribble strip is not picked when faders are assigned.
                                                         false,             // Canonical resolution value.
                                                         1.0),
                       new OffsetRealSnapshotStorageGenericStorage(this, compressorDriver.AutoSection),
                       new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                                       0,
                                                       "MultiBandCompAttackFunction: UpdateHardware(m_band={0}) called with value {1}",
                                                       band, CurrentRealValue);
            // Attack changes for a band are passed to the driver through this call with the band
            // index. The value itself is reached through this function, not passed as an argument.
            driver.DeleteGroup(band);
        }
    }

    /// <summary>
    /// This is the knob function for the knee of one band, in dB, on a linear scale.
    /// </summary>
    internal class MultiBandCompKneeFunction : RealGenericFunction
    {
        /// <summary>
        /// The reset value is 0.0 dB, the bottom of the 0.0 to 40.0 dB range.
        /// </summary>
        private static readonly RealValueEventArgs FunctionResetValue = new RealValueEventArgs(0.0);

        private OutlineHelper driver;

        private int band;

        public MultiBandCompKneeFunction(string name,
                                         int returnChannel,
                                         AssignerRegularity dataLocation,
                                         int channel,
                                         int bandIndex,
                                         OutlineHelper compressorDriver) // Range from 0.0 dB to 40.0 dB.
                                                                     // No user resolutions or return resolution callback.
                                                                     // Zero threshold is disabled.
            : base(FunctionResetValue, 0.0, 40.0, double.NaN, double.NaN, false)
        {
            // The fields are set before SetFunctions, in the same order as the makeup and attack
            // functions.
            driver = compressorDriver;
            band = bandIndex;
            SetFunctions(new KnobGenericAssignerFunction(         // Name of this function.
                                                         name,       // Data location.
                                                         dataLocation,       // Return channel identifier.
                                                         returnChannel,       // Processor channel that this function will interact with.
                                                         channel,       // How to display the unit.
                                                         DisplayAs.DisplayAsGain,
                                                         PRIRORA.DisplayUtils.StandardLegends.DynKneeLegends,

                                                         // Underlying custom function.
                                                         this,    // Unlatch the function if there is a unit change.
                                                         false,   // Do not display the unit in the legend.
                                                         ScaleType.Linear, // Offset value to apply to the display.
                                                         double.NaN,
                                                         double.NaN,
                                                         1.0,            // No display values are scaled.
                                                         DisplayUnits.DisplayUnitsUnknown, // No map table.
                                                         KnobGenericAssignerFunction.LinkBehaviour.Independent,  // No fixed point digits for legend.
                                                         false,             // Scribble strip is not picked when faders are assigned.
                                                         false,             // Canonical resolution value.
                                                         1.0),
                       new OffsetRealSnapshotStorageGenericStorage(this, compressorDriver.AutoSection),
                       new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                                       0,
                                                       "MultiBandCompKneeFunction: UpdateHardware(m_band={0}) called with value {1}",
                                                       band, CurrentRealValue);
            // Knee changes for a band are forwarded to the driver with the band index only.
            driver.BatchBuildReference(band);
        }
    }

    /// <summary>
    /// This is the knob function for the low crossover frequency shared by all bands, in Hz, on a
    /// logarithmic scale.
    /// </summary>
    internal class MultiBandCompLowFreqFunction : RealGenericFunction
    {
        /// <summary>
        /// The reset value is 30 Hz, the bottom of the 30 to 1000 Hz range.
        /// </summary>
        private static readonly RealValueEventArgs FunctionResetValue = new RealValueEventArgs(30.0);

        private OutlineHelper driver;

        public MultiBandCompLowFreqFunction(string name,
                                            int returnChannel,
                                            AssignerRegularity dataLocation,
                                            int channel,
                                            OutlineHelper compressorDriver) // Range from 30 Hz to 1000 Hz.
                                                                       // The control is logarithmic and the transfer characteristic is flat shaped.
                                                                       // No user resolutions or return resolution callback.
                                                                       // Zero threshold is disabled.
            : base(FunctionResetValue, 30.0, 1000.0, double.NaN, double.NaN, false)
        {
            // The frequency controls use Factor snapshot storage and Factor grouping, not the
            // Offset variants used by the dB and time controls. Linked or stored values are
            // handled as ratios, which suits a logarithmic Hz scale. The 0.4 passed here replaces
            // the 1.0 the other functions pass in the same position.
            SetFunctions(new KnobGenericAssignerFunction(         // Name of this function.
                                                         name,       // Data location.
                                                         dataLocation,       // Return channel identifier.
                                                         returnChannel,       // Processor channel that this function will interact with.
                                                         channel,       // How to display the unit.
                                                         DisplayAs.DisplayAsFreq,
                                                         new[] { "LoF", "LoFreq", "Lo Freq" },

                                                         // Underlying custom function.
                                                         this,    // Unlatch the function if there is a unit change.
                                                         false,   // Do not display the unit in the legend.
                                                         ScaleType.Logarithmic, // Offset value to apply to the display.
                                                         double.NaN,
                                                         double.NaN,
                                                         0.4,
                                                         DisplayUnits.DisplayUnitsUnknown, // No map table.
                                                         KnobGenericAssignerFunction.LinkBehaviour.Independent,  // No fixed point digits for legend.
                                                         false,             // Scribble strip is not picked when faders are assigned.
                                                         false,             // Canonical resolution value.
                                                         1.0),
                       new FactorRealSnapshotStorageGenericStorage(this, compressorDriver.AutoSection),
                       new FactorRelativeMasterSlaveGenericGrouping(this, null));
            // Unlike the makeup, max GR, attack and knee functions, this one keeps no band index.
            // The low crossover is one value for the whole compressor, so UpdateHardware calls the
            // driver with no arguments.
            driver = compressorDriver;
        }

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                                       0,
                                                       "MultiBandCompLowFreqFunction: UpdateHardware() called with value {0}",
                                                       CurrentRealValue);
            // Every low-crossover change goes through this one driver call with no band index. The
            // frequency reaches the driver only through the state this function holds.
            driver.CleanFile();
        }
    }

    /// <summary>
    /// This is the knob function for the high crossover frequency shared by all bands, in Hz, on a
    /// logarithmic scale.
    /// </summary>
    internal class MultiBandCompHighFreqFunction : RealGenericFunction
    {
        /// <summary>
        /// The reset value is 12000 Hz, the top of the 1000 to 12000 Hz range. This puts the high
        /// crossover as high as it can go.
        /// </summary>
        private static readonly RealValueEventArgs FunctionResetValue = new RealValueEventArgs(12000.0);

        private OutlineHelper driver;

        public MultiBandCompHighFreqFunction(string name,
                                             int returnChannel,
                                             AssignerRegularity dataLocation,
                                             int channel,
                                             OutlineHelper compressorDriver) // Range from 1000 Hz to 12000 Hz.
                                                                        // The control is logarithmic and the transfer characteristic is flat shaped.
                                                                        // No user resolutions or return resolution callback.
                                                                        // Zero threshold is disabled.
            : base(FunctionResetValue, 1000.0, 12000.0, double.NaN, double.NaN, false)
        {
            // This matches the low crossover: Factor storage and grouping, a logarithmic scale and
            // 0.4 in place of 1.0. The range starts at 1000 Hz, where the low crossover range
            // ends. Both ranges include 1000 Hz, so both crossovers can be set to that same
            // frequency.
            SetFunctions(new KnobGenericAssignerFunction(         // Name of this function.
                                                         name,       // Data location.
                                                         dataLocation,       // Return channel identifier.
                                                         returnChannel,       // Processor channel that this function will interact with.
                                                         channel,       // How to display the unit.
                                                         DisplayAs.DisplayAsFreq,
                                                         new[] { "HiF", "HiFreq", "Hi Freq" },

                                                         // Underlying custom function.
                                                         this,    // Unlatch the function if there is a unit change.
                                                         false,   // Do not display the unit in the legend.
                                                         ScaleType.Logarithmic, // Offset value to apply to the display.
                                                         double.NaN,
                                                         double.NaN,
                                                         0.4,
                                                         DisplayUnits.DisplayUnitsUnknown, // No map table.
                                                         KnobGenericAssignerFunction.LinkBehaviour.Independent,  // No fixed point digits for legend.
                                                         false,             // Scribble strip is not picked when faders are assigned.
                                                         false,             // Canonical resolution value.
                                                         1.0),
                       new FactorRealSnapshotStorageGenericStorage(this, compressorDriver.AutoSection),
                       new FactorRelativeMasterSlaveGenericGrouping(this, null));
            // The high crossover is shared across all bands like the low one, so no band index is
            // stored. The driver field is set after SetFunctions. If SetFunctions caused an
            // UpdateHardware call during construction, driver would still be null here.
            driver = compressorDriver;
        }

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                                       0,
                                                       "MultiBandCompHighFreqFunction: UpdateHardware() called with value {0}",
                                                       CurrentRealValue);
            // This is the only driver call for the high crossover. It is made for every change,
            // with no band argument.
            driver.FreeStream();
        }
    }
}
