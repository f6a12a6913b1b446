/*
 * Option switch for one group's rehearse mode, exposed through IProvidesGroupRehearseMode. Changes
 * reported by the base OptionChanged event are relayed as GroupRehearseModeChanged. The setter
 * writes the mode back as a boolean value. Each UpdateHardware run writes the current state to a
 * shared trace source after the base update.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// A generic BoolOption that implements IProvidesGroupRehearseMode and logs its state
    /// whenever it changes. Used for group-rehearse buttons.
    /// </summary>
    class LineToken :
            PRIRORA.AudioServer.Common.CentreSectionLib.BoolOptionFunction,
            IProvidesGroupRehearseMode
    {
        readonly int groupRehearseNumber;
        private EventHandler groupRehearseModeChanged;

        /// <summary>
        /// A single trace source named GroupRehearsalMode, at Information level, shared by every
        /// instance.
        /// </summary>
        private static readonly SeverityTraceSource logSource = new SeverityTraceSource("GroupRehearsalMode", SourceLevels.Information);

        public LineToken(
                int groupRehearseNumber, 
                string name, 
                AssignerRegularity id, 
                int min, 
                int max,
                string[] optionNames,
                BoolValueEventArgs initialValue,
                GenericFunctionStorageClass genStoreClassOption = GenericFunctionStorageClass.NoStorage)
            : base(name, id, min, max, optionNames,  initialValue, genStoreClassOption)
        {
            this.groupRehearseNumber = groupRehearseNumber;

            // Relays every option change to GroupRehearseModeChanged subscribers.
            OptionChanged += OnOptionChanged;
        }

        void OnOptionChanged(object sender, EventArgs e)
        {
            OnGroupRehearseModeChanged();
        }

        public FunctionId FunctionId
        {
            get { return base.GenericAssignerFunction.Id; }
        }

        public int GroupRehearseNumber
        {
            get { return groupRehearseNumber; }
        }

        public bool GroupRehearseMode
        {
            get
            {
                // Reports off while no current value is set, rather than dereferencing null.
                return (CurrentBoolValue != null) ? CurrentBoolValue.BoolValue : false;
            }
            set
            {
                // Maps the flag onto the shared True or False event args, then passes them to
                // SetValue with origin Unknown.
                BoolValueEventArgs bevea = value ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                SetValue(bevea, false, FunctionNewValueOrigin.Unknown);
            }
        }

        public event EventHandler GroupRehearseModeChanged
        {
            // These explicit accessors store subscribers in the private delegate field that
            // OnGroupRehearseModeChanged invokes.
            add { groupRehearseModeChanged += value; }
            remove { groupRehearseModeChanged -= value; }
        }

        void OnGroupRehearseModeChanged()
        {
            if (groupRehearseModeChanged != null)
            {
                groupRehearseModeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the hardware and logs the group rehearse mode.
        /// </summary>
        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            // Example: with group 3 on, this logs "Group 3 Rehearse Mode is turned On". The log is
            // written on every run, whether or not the value changed.
            logSource.TraceEvent(TraceEventType.Information, 0, string.Format("Group {0} Rehearse Mode is turned {1}", GroupRehearseNumber, GroupRehearseMode ? "On" : "Off"));
        }
    }
}
