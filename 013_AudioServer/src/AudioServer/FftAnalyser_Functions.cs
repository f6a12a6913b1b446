using System;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.DisplayUtils;
    using PRIRORA.AssignerLib;

    /// <summary>
    /// Analyser offset, a gain knob in decibels.
    /// </summary>
    class FftAnalyserFunction : RealGenericFunction
    {
        private readonly FftAnalyserBlock m_owner;

        private static readonly string[] Legends = { "Gain" };

        private static readonly RealValueEventArgs RealValueEventArgsDefault = new RealValueEventArgs(0);

        /// <summary>
        /// The offset range is -30 dB to +30 dB, the default is 0 dB, and the knob moves in 1 dB
        /// steps.
        /// </summary>
        public FftAnalyserFunction(string name, AssignerRegularity regularity, int regular, int index, FftAnalyserBlock owner)
            : base(RealValueEventArgsDefault, -30.0, 30.0, double.NaN, double.NaN,
            false)
        {
            SetFunctions(
                // the gain control
                new KnobGenericAssignerFunction(
                    name, regularity, regular, index, DisplayAs.DisplayAsGain,
                    Legends, this, false,              ScaleType.Linear, double.NaN, double.NaN,
                    travelMultiplier: 1.0, displayUnits: DisplayUnits.DisplayUnitsUnknown),

                new OffsetRealSnapshotStorageGenericStorage (this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );
            m_owner = owner;
        }

        /// <summary>
        /// Every offset change goes straight to the DSP through the owner. While no analyser is
        /// allocated, nothing is written.
        /// </summary>
        protected override void UpdateHardware()
        {
            // write the offset to the analyser
            m_owner.UpdateOffset();
        }
    }

    /// <summary>
    /// Decay speed of the analyser, small switch.
    /// </summary>
    class FftAnalyserSpeedFunction : EnumGenericFunction<FftAnalyserSpeed>
    {
        private readonly FftAnalyserBlock m_owner;

        /// <summary>
        /// Slow is the default, and it is also what UpdateSpeed falls back to for an unknown value.
        /// </summary>
        private const FftAnalyserSpeed DefaultEnum = FftAnalyserSpeed.Slow;

        private static readonly EnumValueEventArgs<FftAnalyserSpeed> EnumValueEventArgsDefault =
            EnumValueEventArgs<FftAnalyserSpeed>.GetEnumValueEventArgs(DefaultEnum);

        public FftAnalyserSpeedFunction(string name, AssignerRegularity regularity, int regular, int index, FftAnalyserBlock owner)
            : base(EnumValueEventArgsDefault, null, false)
        {
            m_owner = owner;
            SetFunctions(
                new EnumGenericAssignerFunction<FftAnalyserSpeed>(name, regularity, regular, index, StandardLegends.SpeedLegends, this, DisplayAs.DisplayAsSpeed),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The actual DSP write, including the enum-to-integer mapping, happens in the owner.
        /// </summary>
        protected override void UpdateHardware()
        {
            FftAnalyserBlock.Sd.TraceEvent(TraceEventType.Verbose, 0,
                "FftAnalyserSpeedFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            m_owner.UpdateSpeed();
        }
    }

    /// <summary>
    /// Run switch, on by default. It only gates whether new data is written, so there is no
    /// hardware to update.
    /// </summary>
    class FftAnalyserRunFunction : BoolGenericFunction
    {
        private static readonly string[] Legends = { "Play" };

        public FftAnalyserRunFunction(string name, AssignerRegularity regularity, int regular, int index, FftAnalyserBlock owner)
            : base(BoolValueEventArgs.True, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name, regularity, regular, index, Legends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // have nothing to do here as this is just to switch on/off writing
        }
    }


    /// <summary>
    /// Spectrogram wipe switch, off by default. It is read as an input by the analyser rather than
    /// pushed to hardware.
    /// </summary>
    class FftAnalyserSpecgramWipeFunction : BoolGenericFunction
    {
        private static readonly string[] Legends = { "Wipe" };

        public FftAnalyserSpecgramWipeFunction(string name, AssignerRegularity regularity, int regular, int index, FftAnalyserBlock owner)
            : base(BoolValueEventArgs.False, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name, regularity, regular, index, Legends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // not much to do as this switch is just an input to the analyser
        }
    }


    /// <summary>
    /// This function chooses what to display in the digital
    /// counter.  If set to True then it will show max bin, if set to false it will show
    /// the user position.
    /// </summary>
    class FftAnalyserShowMaxFunction : BoolGenericFunction
    {
        /// <summary>
        /// The first legend is the short label and the second is the long label.
        /// </summary>
        private static readonly string[] Legends = { "Max", "Show Max" };

        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;

        public FftAnalyserShowMaxFunction(string name, AssignerRegularity regularity, int regular, int index, FftAnalyserBlock owner)
            : base(DefaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name, regularity, regular, index, Legends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // nothing needed here as the meter block needs this value.
        }
    }


    /// <summary>
    /// Counter for selected bin content.  This function chooses what to display in the digital
    /// counter.  If set to True then it will show selected bin, if set to false it will show
    /// the max pos.
    /// </summary>
    class FftAnalyserShowUserFunction : BoolGenericFunction
    {
        private static readonly string[] Legends = { "User", "Show User" };

        /// <summary>
        /// Show-max and show-user both default to true, so the readout's choice between them rests
        /// on how the counter block reads the two values.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;

        public FftAnalyserShowUserFunction(string name, AssignerRegularity regularity, int regular, int index, FftAnalyserBlock owner)
            : base(DefaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name, regularity, regular, index, Legends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // nothing is needed here as the counter block needs this value.
        }
    }

    /// <summary>
    /// Switches the difference display between grouped analysers.
    /// </summary>
    class FftAnalyserDifferenceFunction : BoolGenericFunction
    {
        /// <summary>
        /// The legend reads right minus left, because this switch is meant for a grouped pair of
        /// analysers.
        /// </summary>
        private static readonly string[] Legends = { "R-L" };

        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public FftAnalyserDifferenceFunction(string name, AssignerRegularity regularity, int regular, int index, FftAnalyserBlock owner)
            : base(DefaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name, regularity, regular, index, Legends, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
           );
        }

        protected override void UpdateHardware()
        {
            // not much to do as this switch is just an input to the analyser
        }
    }

    /// <summary>
    /// Graph of the master analyser, shared with the graphs of its slave analysers.
    /// </summary>
    class FftAnalyserMasterGraphFunction : RegistryTree
    {
        public FftAnalyserMasterGraphFunction(string name, AssignerRegularity regularity, int regular, int index, BitmapSettings owner)
            : base(name, regularity, regular, index, owner, 0, DisplayAs.DisplayAsGraph)
        {
            // Only a master block listens for group changes. Slave blocks receive graph data
            // pushed from their master instead.
            if (AssignerRegularityHelper.IsMasterRegularity(regularity))
            {
                rootOutputAndreasonCount.SlaveGroupsChangedEvent += SlaveGroupsChanged;
            }
        }

        private void SlaveGroupsChanged(object sender, EventArgs eventArgs)
        {
            UpdateSlaveGraphs();
        }

        /// <summary>
        /// Non-master blocks do nothing here. Their prepare data is set by the master in
        /// UpdateSlaveGraphs.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                if (PrepareData == null)
                {
                    // The prepare data is created only once and then reused. Its regularity and
                    // regular are refreshed on every pass.
                    PrepareData = new RegularityRegularMeterGraphPrepareEventArgs();
                }
                var prepareData = PrepareData as RegularityRegularMeterGraphPrepareEventArgs;
                prepareData.Regularity = Regularity;
                prepareData.Regular = Regular;
                base.CollatePrepareData();
                // The slaves are pushed after the base collation, so they receive the freshly
                // prepared data.
                UpdateSlaveGraphs();
            }
        }

        private void UpdateSlaveGraphs()
        {
            foreach (var slave in rootOutputAndreasonCount.GetSlaveBlocks().OfType<FftAnalyserBlock>())
            {
                // Every slave's master graph is given the same PrepareData instance, so all of
                // them display the master's graph.
                slave.MasterGraphAssignerFunction.PrepareData = PrepareData;
                slave.MasterGraphAssignerFunction.PrepareAllControls(AssignableFunction.PrepareDisplayAction.CallDisplay);
            }
        }
    }

    /// <summary>
    /// Mute switch that can be locked off.
    /// </summary>
    class LockableMuteFunction : BoolGenericFunction
    {
        private readonly DirectoryInvoker m_owner;
        private bool m_locked;

        /// <summary>
        /// The second LED state is passed as null, so only the first and third states are
        /// customised: red and yellow.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue FirstLedState =
            new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.Red, LedColourType.NotSet);
        private static readonly SwitchGenericAssignerFunction.LedValue ThirdLedState =
            new SwitchGenericAssignerFunction.LedValue(LedStatus.On, LedColourType.Yellow, LedColourType.NotSet);

        public LockableMuteFunction(string name, AssignerRegularity regularity, int regular, int index, BoolValueEventArgs defaultValue, DirectoryInvoker owner)
            : base(defaultValue, false)
        {
            SwitchGenericAssignerFunction switchFunction;
            SetFunctions(
                switchFunction = new SwitchGenericAssignerFunction(name, regularity, regular, index, StandardLegends.MuteLegends, this),
                new SnapshotStorageGenericStorage(this, AutoSection.Mute),
                new BoolRelativeMasterSlaveGenericGrouping(this));
            switchFunction.SetLedStates(FirstLedState, null, ThirdLedState);
            m_owner = owner;
        }

        public bool Locked
        {
            get { return m_locked; }
            private set { m_locked = value; }
        }

        protected override void UpdateHardware()
        {
            m_owner.LoadTreeNode();
        }

        public void SetLocked(bool locked)
        {
            Locked = locked;
            // Locking forces the mute off. Unlocking leaves the current value as it is.
            if (Locked)
            {
                SetValue(BoolValueEventArgs.False, false);
            }
            // When locked, input validity is set to invalid; when unlocked, it goes back to
            // valid.
            GenericAssignerFunction.SetInputValidity(locked ? InputValidity.InputInvalid : InputValidity.InputValid, true);
        }
    }
}
