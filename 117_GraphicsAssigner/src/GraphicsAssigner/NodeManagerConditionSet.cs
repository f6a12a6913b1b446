/*
 * Groups register through UncheckToolbox into a set, so registering the same group twice has no
 * effect. An integer input is passed to UnregisterSelection on each registered group, and other
 * value types are ignored. The display starts at -1.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{

    // Passes a received selection value on to all registered effect groups so they drop that selection
    internal class NodeManagerConditionSet : AssignerFunction
    {
        private HashSet<EffectFunctionGroup> _groups = new HashSet<EffectFunctionGroup>();

        public NodeManagerConditionSet(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.Text,
                new IntValueEventArgs(-1), InputValidity.Assignment, OutputValidity.Display)
        {
        }

        internal void UncheckToolbox(EffectFunctionGroup group)
        {
            lock (_groups)
            {
                _groups.Add(group);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            var intValue = e as IntValueEventArgs;
            if (intValue != null)
            {
                List<EffectFunctionGroup> groups;
                lock (_groups)
                {
                    // The set is copied under the lock and the groups are called outside it. A
                    // group can therefore register during the loop without breaking the
                    // enumeration, and no callback runs while the lock is held.
                    groups = _groups.ToList();
                }
                foreach (var group in groups)
                {
                    group.UnregisterSelection(intValue.IntValue);
                }
            }
        }
    }
}
