/*
 * Fans an integer command out to every registered effect group. SearchAddin adds groups to a
 * shared set, and Input forwards the value of each IntValueEventArgs to each group's ListCommand;
 * other value types are ignored. Both paths lock the set.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsAssigner
{
    internal class ActivatorTypeActivityQueue : AssignerFunction
    {
        /// <summary>
        /// Because this is a HashSet, a group registered twice still gets only one ListCommand call
        /// per input.
        /// </summary>
        private HashSet<EffectFunctionGroup> effectGroups = new HashSet<EffectFunctionGroup>();

        public ActivatorTypeActivityQueue(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.Month, new IntValueEventArgs(-1), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.NotApplicable, LedColourType.NoColours)
        { }

        internal void SearchAddin(EffectFunctionGroup effectGroup)
        {
            lock (effectGroups)
            {
                effectGroups.Add(effectGroup);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs code = e as IntValueEventArgs;
            if (code != null)
            {
                List<EffectFunctionGroup> groups;
                lock (effectGroups)
                {
                    // The set is copied under the lock and the calls are made after it is
                    // released, so ListCommand never runs while the lock is held and a concurrent
                    // SearchAddin cannot change the set during enumeration.
                    groups = effectGroups.ToList();
                }
                foreach (EffectFunctionGroup group in groups)
                {
                    group.ListCommand(code.IntValue);
                }
            }
        }
    }
}
