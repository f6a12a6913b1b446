/*
 * Defines knob-style reverb parameters, each a RealGenericFunction subclass with a class-wide
 * default, a pair of values that brackets it, and three helpers built in its constructor: a knob
 * assigner carrying the display kind, legend set and scale, a snapshot storage tied to the owner's
 * AutoSection, and a master-slave grouping. When the base calls UpdateHardware, every class except
 * MenuToken passes the work to one StreamManager method. That method reads this function's
 * CurrentRealValue under a lock, converts it and writes it to the DSP processor. The two
 * logarithmic frequency knobs use Factor storage and grouping, and every linear knob uses the
 * Offset variants.
 */
#region Using Directives


#endregion

namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.AudioEngineLib;

    /// <summary>
    /// Percent knob from 1 to 100 with room-size legends that reports to a ConditionAttribute
    /// rather than a StreamManager; the constructor reads AutoSection from that owner, so passing
    /// null throws.
    /// </summary>
    internal class MenuToken : RealGenericFunction
    {
        /// <summary>
        /// Static, so one default of 100 is shared by all instances and is available to the base
        /// constructor before any instance field is set.
        /// </summary>
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(100.0);

        private ConditionAttribute valuesToken;

        /// <summary>
        /// The parameter order differs from the assigner's: nameToken becomes the knob name, and
        /// the rest are forwarded as syncObjectLength, reasonCount, activeKeywords. Swapping two of
        /// them here would compile if the types match, so check call sites when editing.
        /// </summary>
        public MenuToken(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, ConditionAttribute activeNames)
            : base(optionsToken, 1.0, 100.0, double.NaN, double.NaN, false)
        {
            valuesToken = activeNames;

            // Passing this lets the assigner, storage and grouping act on this function; the
            // trailing false and ScaleType.Linear give a linear knob.
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent,
                                               PRIRORA.DisplayUtils.StandardLegends.ReverbSizeLegends, this,
                                               false, ScaleType.Linear),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // Logs at Verbose level through the owner type's static trace source before notifying
            // the owner; the log text reads ReverbPlateVerbSizeFunction, which is what to search
            // for.
            ConditionAttribute.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateVerbSizeFunction: Update Hardware called with value {0}", CurrentRealValue);
            valuesToken.ResolveDatabase();
        }
    }
    /// <summary>
    /// Percent knob from 0 to 100, default 50, with damping legends; the owner's
    /// UnregisterPartition copies the value into DampLevel unchanged, so 50 on the knob is 50 in
    /// the DSP.
    /// </summary>
    internal class ActivatorInfo : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(50.0);

        private StreamManager activeColor;

        public ActivatorInfo(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent,
                                               PRIRORA.DisplayUtils.StandardLegends.ReverbDampingLegends, this,
                                               false, ScaleType.Linear),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // The owner skips the write while no DSP processor is allocated, so changes made
            // before allocation are not sent from here.
            activeColor.UnregisterPartition();
        }
    }
    /// <summary>
    /// Percent knob from 0 to 100, default 100, with FX mix legends; the owner's UnregisterPage
    /// multiplies by 0.01 before writing DryWet, so 100 becomes 1.0 and 25 becomes 0.25.
    /// </summary>
    internal class ActivatorHelper : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(100.0);

        private StreamManager activeColor;

        public ActivatorHelper(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent,
                                               PRIRORA.DisplayUtils.StandardLegends.FxMixLegends, this,
                                               false, ScaleType.Linear),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // The percent-to-fraction scaling lives in the owner, not in this class.
            activeColor.UnregisterPage();
        }
    }
    /// <summary>
    /// Logarithmic frequency knob from 20 to 500, default 20, with HPF legends; the owner's
    /// FormatControl writes 2π·f divided by the sample rate, so 20 at 48000 becomes about 0.00262.
    /// </summary>
    internal class AspectEditor : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(20.0);

        private StreamManager activeColor;

        public AspectEditor(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, 20.0, 500.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsFreq,
                                               PRIRORA.DisplayUtils.StandardLegends.HpfFreqLegends, this,
                                               false, ScaleType.Logarithmic),
                new FactorRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // The owner's sample-rate handler calls this same method, so knob moves and rate
            // changes share one conversion.
            activeColor.FormatControl();
        }
    }
    /// <summary>
    /// Gain knob from -20 to 20 with a default of 0 and FX input-gain legends; the owner's
    /// ReduceFunction sends the reading through DBToGain, so the DSP receives the converted number,
    /// not the knob value.
    /// </summary>
    internal class ContextSite : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);

        private StreamManager activeColor;

        public ContextSite(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, -20.0, 20.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsGain,
                                               PRIRORA.DisplayUtils.StandardLegends.FxInputGainLegends, this,
                                               false, ScaleType.Linear),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // The owner reads the value from its own stored field for this parameter, so it only
            // sees changes if that field holds this same instance.
            activeColor.ReduceFunction();
        }
    }
    /// <summary>
    /// Logarithmic frequency knob from 500 to 22000 that defaults to its top value, with LPF
    /// legends; the owner writes 2π·f over the sample rate, so 22000 at 48000 becomes about 2.88.
    /// </summary>
    internal class PaneLoader : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(22000.0);

        private StreamManager activeColor;

        public PaneLoader(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, 500.0, 22000.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsFreq,
                                               PRIRORA.DisplayUtils.StandardLegends.LpfFreqLegends, this,
                                               false, ScaleType.Logarithmic),
                new FactorRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // The owner's sample-rate handler runs this same method as well.
            activeColor.DeployNetwork();
        }
    }
    /// <summary>
    /// Gain knob with ContextSite's -20 to 20 range and 0 default but FX output-gain legends; the
    /// owner's DisposeMemory converts through DBToGain and writes OutputGain.
    /// </summary>
    internal class ToolboxQueue : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);

        private StreamManager activeColor;

        public ToolboxQueue(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, -20.0, 20.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsGain,
                                               PRIRORA.DisplayUtils.StandardLegends.FxOutputGainLegends, this,
                                               false, ScaleType.Linear),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // The dB conversion happens in the owner; this class only triggers it.
            activeColor.DisposeMemory();
        }
    }
    /// <summary>
    /// Time knob from 0 to 160, default 0, with pre-delay legends; EnableProcess divides by 1000,
    /// multiplies by the sample rate and truncates to int, so 100 at 48000 writes 4800 and 0.5 at
    /// 44100 writes 22.
    /// </summary>
    internal class ActivatorToken : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0.0);

        private readonly StreamManager activeColor;

        public ActivatorToken(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, 0.0, 160.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            // Only this knob passes the extra arguments double.NaN and 55 to the assigner; the
            // other knobs leave them out.
            SetFunctions(
                new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsTime,
                                               PRIRORA.DisplayUtils.StandardLegends.ReverbPreDelayLegends, this,
                                               false, ScaleType.Linear, double.NaN, 55),
                new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // The written pre-delay count depends on the sample rate, so the owner also runs this
            // path when the rate changes.
            activeColor.EnableProcess();
        }
    }
}
