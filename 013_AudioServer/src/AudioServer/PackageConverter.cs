using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// A broadcast control that flips the states of attached group-level rehearse controls
    /// </summary>
    class PackageConverter : DisableableAssignerFunction
    {
        private readonly IDictionary<int, IProvidesGroupRehearseMode> groupRehearseFunctions;
        /// <summary>
        /// Set only in SendToDisplays, so it tracks what the LED shows, not what was last
        /// requested.
        /// </summary>
        private bool globalRehearseMode;
        private static readonly SeverityTraceSource logSource = new SeverityTraceSource("GlobalRehearsalMode", SourceLevels.Information);

        /// <summary>
        /// Gets whether the global rehearse mode is on.
        /// </summary>
        public bool CloneBuilder { get { return globalRehearseMode; } }

        /// <summary>
        /// Raised when the global rehearse mode has changed.
        /// </summary>
        public event EventHandler childFont;

        public PackageConverter(string name, AssignerRegularity id, int min, int max, string[] labels, int initialValue)
                : base(name, id, min, max, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            AddLegends(labels);
            // initialValue is only the dictionary's starting capacity, not a starting state.
            groupRehearseFunctions = new Dictionary<int, IProvidesGroupRehearseMode>(initialValue);
        }

        private void OnGlobalRehearseModeChanged()
        {
            EventHandler handler = childFont;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Attaches the group rehearse functions this control is responsible for.
        /// </summary>
        /// <param name="dependantFunctions"></param>
        public void TestEmulator(IDictionary<int, IProvidesGroupRehearseMode> dependantFunctions)
        {
            // Handlers are hooked over all values, so calling this twice subscribes earlier groups
            // again and they raise the LED update more than once.
            groupRehearseFunctions.AddRange(dependantFunctions);

            foreach (IProvidesGroupRehearseMode value in groupRehearseFunctions.Values)
            {
                value.GroupRehearseModeChanged += OnGroupRehearseModeChanged;
            }
        }

        /// <summary>
        /// Called whenever the rehearse mode of an attached group changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnGroupRehearseModeChanged(object sender, EventArgs e)
        {
            //Update the indicator LED to indicate that our global indicator is on if all group-rehearse indicators are on

            bool newStatus = groupRehearseFunctions.Values.All(x => x.GroupRehearseMode);
            // With no groups attached All returns true, so the global LED would show On.
            SendToDisplays(newStatus ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public override void SendToDisplays(ValueEventArgs e)
        {
            base.SendToDisplays(e);

            LedValueEventArgs boolValue = e as LedValueEventArgs;            
            
            bool oldValue = globalRehearseMode;
            // Any value that is not an LED On, including null or another type, counts as off.
            globalRehearseMode = boolValue != null && boolValue.LedStatus == LedStatus.On;

            // The event and log fire only on a change of the shown state, not on every display
            // send.
            if (oldValue != globalRehearseMode)
            {
                OnGlobalRehearseModeChanged();

                logSource.TraceEvent(TraceEventType.Information, 0, "Global Rehearsal Mode is turned " + (globalRehearseMode ? "On" : "Off"));
            }
        }

        /// <summary>
        /// Toggles the rehearse mode of all attached groups when the switch is released or held
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs newValue = e as SwitchValueEventArgs;

            if (newValue == null) return;
            
            // Every group is set to the opposite of the global state, so a mixed set of groups all
            // turn on when the global LED is off.
            bool oldValue = globalRehearseMode;

            // Down presses are ignored; both Up and Hold toggle, so a held press followed by
            // release toggles twice.
            if ((newValue.SwitchValue == SwitchEventType.Release) || (newValue.SwitchValue == SwitchEventType.PrePress))
            {
                foreach (IProvidesGroupRehearseMode x in groupRehearseFunctions.Values)
                {
                    x.GroupRehearseMode = !oldValue;
                }
            }
        }
    }
}
