/*
 * Holds a saved master level lockout switch, on by default, and drives each attached
 * MasterLevelGroupLockout through SetMasterLockoutActive. ExtractNetwork attaches a lockout and
 * sets it to the current state immediately. UpdateHardware pushes the state to all attached
 * lockouts, but only when it differs from the value it last saw.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Switch function for the master level lockout of groups.
    /// </summary>
    internal class SymbolDictionary : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.True;

        private bool lastValue;
        /// <summary>
        /// Lockouts are never removed once attached. Adding the same lockout twice makes it receive
        /// each change twice.
        /// </summary>
        private readonly List<MasterLevelGroupLockout> lockouts = new List<MasterLevelGroupLockout>();

        public SymbolDictionary(string name, AssignerRegularity id, int min, int max, string[] labels, GenericStorageProjectItemType storageType = GenericStorageProjectItemType.Misc)
            : base(InitialValue, false)
        {
            lastValue = CurrentBoolValue.BoolValue;
            SetFunctions(new SwitchGenericAssignerFunction(name, id, min, max, labels, this),
                        new ShowfileStorageGenericStorage(this, storageType),
                        new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            bool value = CurrentBoolValue.BoolValue;
            // Example: switching from true to false sets lastValue to false and turns off every
            // lockout's master lockout. A repeated false does nothing.
            if (value != lastValue)
            {
                lastValue = value;
                foreach (MasterLevelGroupLockout lockout in lockouts)
                {
                    ApplyLockout(lockout);
                }
            }
        }

        /// <summary>
        /// Attaches a lockout and applies the current state to it.
        /// </summary>
        public void ExtractNetwork(MasterLevelGroupLockout lockout)
        {
            lockouts.Add(lockout);
            ApplyLockout(lockout);
        }

        private void ApplyLockout(MasterLevelGroupLockout lockout)
        {
            lockout.SetMasterLockoutActive(CurrentBoolValue.BoolValue);
        }
    }
}
