/*
 * Holds a saved group auto-null switch, off by default, and copies it to the
 * AutoNullMasterAssignments property of each attached VCA master/slave grouping. ReduceTemplate
 * attaches a grouping and sets the property at once. UpdateHardware rewrites the property on all
 * groupings, but only when the value has changed since the last run.
 */
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Switch function for the group auto-null of VCA master assignments.
    /// </summary>
    internal class ViewResolver : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;

        /// <summary>
        /// Last value pushed by UpdateHardware. It is seeded from the initial false, so a first run
        /// with no change skips the loop.
        /// </summary>
        private bool lastValue;
        private readonly List<RealVcaMasterSlaveGenericGrouping> groupings = new List<RealVcaMasterSlaveGenericGrouping>();

        public ViewResolver(string name, AssignerRegularity id, int min, int max)
            : base(InitialValue, false)
        {
            lastValue = CurrentBoolValue.BoolValue;
            SetFunctions(new SwitchGenericAssignerFunction(name, id, min, max, new[] { "Null", "AutoNull", "Group Auto-Null" }, this),
                        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                        new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            bool value = CurrentBoolValue.BoolValue;
            if (value != lastValue)
            {
                lastValue = value;
                // Example: going from false to true sets AutoNullMasterAssignments to true on
                // every grouping attached so far. Groupings attached later get the value from
                // ReduceTemplate instead.
                foreach (RealVcaMasterSlaveGenericGrouping grouping in groupings)
                {
                    ApplyAutoNull(grouping);
                }
            }
        }

        /// <summary>
        /// Attaches a grouping and applies the current auto-null state to it.
        /// </summary>
        public void ReduceTemplate(RealVcaMasterSlaveGenericGrouping grouping)
        {
            groupings.Add(grouping);
            ApplyAutoNull(grouping);
        }

        private void ApplyAutoNull(RealVcaMasterSlaveGenericGrouping grouping)
        {
            grouping.AutoNullMasterAssignments = CurrentBoolValue.BoolValue;
        }
    }
}
