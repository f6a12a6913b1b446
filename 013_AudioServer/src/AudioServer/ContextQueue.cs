/*
 * Holds a saved on/off servo state and passes it to every attached VCA master/slave grouping
 * through SetSlaveShowsMasterOffsetMode. SortIcon attaches a grouping and applies the state at
 * once. UpdateHardware applies the state again to all attached groupings, but only when the value
 * differs from the one it last saw.
 */
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Switch function for the servo mode of VCA master / slave groupings.
    /// </summary>
    internal class ContextQueue : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;

        /// <summary>
        /// Value seen at the last UpdateHardware run. The constructor seeds it from the initial
        /// value, so a run with no change does nothing.
        /// </summary>
        private bool lastValue;
        private readonly List<RealVcaMasterSlaveGenericGrouping> groupings = new List<RealVcaMasterSlaveGenericGrouping>();

        public ContextQueue(string name, AssignerRegularity id, int min, int max)
            : base(InitialValue, false)
        {
            lastValue = CurrentBoolValue.BoolValue;
            SetFunctions(new SwitchGenericAssignerFunction(name, id, min, max, new[] { "Srvo", "Servo", "Servo Mode" }, this),
                        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                        new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            bool value = CurrentBoolValue.BoolValue;
            // Example: lastValue is false and the current value is true, so every grouping
            // receives true with update set. A second run that still sees true skips the loop.
            if (value != lastValue)
            {
                lastValue = value;
                foreach (RealVcaMasterSlaveGenericGrouping grouping in groupings)
                {
                    ApplyServoMode(grouping, true);
                }
            }
        }

        /// <summary>
        /// Attaches a grouping and applies the current servo mode to it.
        /// </summary>
        public void SortIcon(RealVcaMasterSlaveGenericGrouping grouping)
        {
            groupings.Add(grouping);
            // Passes update as false when a grouping is attached, unlike the change path in
            // UpdateHardware.
            ApplyServoMode(grouping, false);
        }

        private void ApplyServoMode(RealVcaMasterSlaveGenericGrouping grouping, bool update = true)
        {
            grouping.SetSlaveShowsMasterOffsetMode(CurrentBoolValue.BoolValue, update);
        }
    }
}
