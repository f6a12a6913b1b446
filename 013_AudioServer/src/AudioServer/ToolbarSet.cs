/*
 * Lets the user pick a DAW number for one IP-MIDI port and marks that input valid or invalid from
 * the port's current mode. The constructor looks up the port by index through the IpMidiManager
 * singleton. It then registers a linear knob assigner with the caller's name, regularity and
 * index, showfile storage and no grouping. Next it subscribes to the port's mode-change event and
 * computes validity once at once. A hardware update publishes the port index through the shared
 * StubScope. That scope is the same object the DAW function mapper listens to.
 */
namespace AudioServer
{
    using System;
    using PRIRORA.IpMidi;
    using PRIRORA.MidiUtilsLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    class ToolbarSet : IntRealGenericFunction
    {
        static readonly int firstDaw = AssignerRegularityHelper.Min(AssignerRegularity.PerControlledDaw);
        /// <summary>
        /// Default and initial value, one below the lowest DAW, so a fresh function has no DAW
        /// selected.
        /// </summary>
        static readonly int noDaw = firstDaw - 1;
        static readonly int lastDaw = AssignerRegularityHelper.Max(AssignerRegularity.PerControlledDaw);
        static readonly int defaultValue = noDaw;
        static readonly RealValueEventArgs initialValue = new RealValueEventArgs(noDaw);
        static readonly string[] displayNames = {"DAW#", "DAW Number"};

        /// <summary>
        /// The mode against which the port's current mode is checked for inhibition.
        /// </summary>
        static readonly MidiPortMode outputMode = MidiPortMode.Daw;

        /// <summary>
        /// Index of the port this function serves; it is also what is published on each hardware
        /// update.
        /// </summary>
        readonly int ipMidiPortIndex;
        readonly IpMidiPort ipMidiPort;
        readonly IpMidiManager ipMidiManager;
        readonly StubScope dawNumberSource;

        public ToolbarSet(String functionName, AssignerRegularity regularity, int regular, int index, int ipMidiPortIndex, StubScope dawNumberSource)
        : base(initialValue, defaultValue, lastDaw, firstDaw)
        {
            this.ipMidiPortIndex = ipMidiPortIndex;
            this.dawNumberSource = dawNumberSource;

            this.ipMidiManager = Singleton<IpMidiManager>.Instance;
            this.ipMidiPort = this.ipMidiManager.GetIpMidiPort(this.ipMidiPortIndex);
            
            SetFunctions(
            new KnobGenericAssignerFunction(
            functionName,
            regularity,
            regular,
            index,
            DisplayAs.DisplayAsIntReal,
            displayNames,
            this,
            false,

            ScaleType.Linear,
            double.NaN,
            double.NaN,
            1,
            DisplayUnits.DisplayUnitsUnknown),
            
            new ShowfileStorageGenericStorage(
            this,
            GenericStorageProjectItemType.DawControl),
            
            new NoGenericGrouping(this));
            this.ipMidiPort.PortModeChanged += this.OnPortModeChanged;
            // Sets validity right away so it is correct before the first mode-change event
            // arrives.
            this.UpdateView();
        }

        /// <summary>
        /// Inclusive check against the DAW range: firstDaw and lastDaw return true, while noDaw
        /// (firstDaw - 1) returns false.
        /// </summary>
        public static bool UnregisterGroup(int value)
        {
            return value >= firstDaw && value <= lastDaw;
        }

        protected override void UpdateHardware()
        {
            // Publishes the port index, not the chosen number, so listeners must read the current
            // DAW number from the source themselves.
            dawNumberSource.PublishFunction(ipMidiPortIndex);
        }

        void OnPortModeChanged(Object sender, EventArgs e)
        {
            this.UpdateView();
        }

        void UpdateView()
        {
            var mode = this.ipMidiPort.PortMode;
            // The input is invalid exactly when the manager's inhibitor blocks the port's current
            // mode from DAW output mode.
            var validity = this.ipMidiManager.MidiPortModeInhibitor.PortModeIsInhibited(mode, outputMode)
                ? InputValidity.InputInvalid
                : InputValidity.InputValid;
            this.GenericAssignerFunction.SetInputValidity(validity, true);
        }
    }
}
