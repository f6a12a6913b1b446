/*
 * Holds a saved on/off switch that starts on, and passes it to each attached OutlineStack through
 * SplitBuilder. JoinDrive attaches a target and applies the current state straight away.
 * UpdateHardware applies the state again to all targets, but only when it has changed since the
 * last run.
 */
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Switch function that passes its state on to every attached target.
    /// </summary>
    internal class LineQueue : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.True;

        private bool lastValue;
        private readonly List<OutlineStack> targets = new List<OutlineStack>();

        /// <summary>
        /// The storageType argument chooses the showfile storage item type and defaults to Misc.
        /// </summary>
        public LineQueue(string name, AssignerRegularity id, int min, int max, string[] labels, GenericStorageProjectItemType storageType = GenericStorageProjectItemType.Misc)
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
            // lastValue is seeded from the initial true, so a first UpdateHardware that still sees
            // true leaves targets untouched. They already received true when they joined.
            if (value != lastValue)
            {
                lastValue = value;
                foreach (OutlineStack target in targets)
                {
                    ApplyValue(target);
                }
            }
        }

        /// <summary>
        /// Attaches a target and applies the current state to it.
        /// </summary>
        public void JoinDrive(OutlineStack target)
        {
            targets.Add(target);
            ApplyValue(target);
        }

        private void ApplyValue(OutlineStack target)
        {
            target.SplitBuilder(CurrentBoolValue.BoolValue);
        }
    }
}
