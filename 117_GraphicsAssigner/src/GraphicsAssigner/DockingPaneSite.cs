/*
 * A numeric assigner function, starting at -1, that passes each integer it receives to every
 * registered effect function group through EnableDomain. Groups join through
 * ChangeConditionAndClearCommand. The set ignores a group that is already present, and nothing in
 * this class removes a group.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner {
    internal class DockingPaneSite : AssignerFunction {
        private HashSet<EffectFunctionGroup> registeredGroups = new HashSet<EffectFunctionGroup>();

        public DockingPaneSite(string name, AssignerRegularity regularity, int regular, int index)
            : base (name, regularity, regular, index, DisplayAs.Numeric, new IntValueEventArgs(-1), 
            InputValidity.Unvalidated, OutputValidity.Unvalidated, DisplayUnits.Hex, LedColourType.Yellow, true)
        {
        }

        internal void ChangeConditionAndClearCommand(EffectFunctionGroup functionGroup)
        {
            lock (registeredGroups)
            {
                registeredGroups.Add(functionGroup);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            var valueEventArgs = e as IntValueEventArgs;
            // Input that is not an integer value is ignored.
            if (valueEventArgs != null)  {
                List<EffectFunctionGroup> functionGroups;
                // A copy is taken under the lock and the calls run outside it, so registration is
                // not blocked while groups are being notified.
                lock (registeredGroups)  {
                    functionGroups = registeredGroups.ToList();
                }
                foreach (var functionGroup in functionGroups) {
                    functionGroup.EnableDomain(valueEventArgs.IntValue);
                }
            }
        }
    }
}
