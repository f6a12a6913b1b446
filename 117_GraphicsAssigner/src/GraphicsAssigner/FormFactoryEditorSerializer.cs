/*
 * An assigner function shown as a store control with a starting value of -1 that fans integer
 * input out to a set of effect groups. Groups register through FormatStore, and each integer input
 * calls BuildView on every registered group with that value; input of any other type is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsAssigner
{
    internal class FormFactoryEditorSerializer : AssignerFunction
    {
        public FormFactoryEditorSerializer( string featureName,
                                AssignerRegularity regularity,
                                int fbIndex,
                                int functionIndex)
            : base(featureName, regularity, fbIndex, functionIndex, DisplayAs.Store, new IntValueEventArgs(-1),
                    InputValidity.Set, OutputValidity.Set, DisplayUnits.Text, LedColourType.Amber, true)
        {
        }

        /// <summary>
        /// A HashSet, so registering the same group twice keeps one entry; guarded by locking the
        /// set itself.
        /// </summary>
        HashSet<EffectFunctionGroup> groups = new HashSet<EffectFunctionGroup>();

        internal void FormatStore(EffectFunctionGroup group)
        {
            lock (groups)
            {
                groups.Add(group);
            }
        }

        /// <summary>
        /// Handle input values
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            var value = e as IntValueEventArgs;
            if (value != null)
            {
                List<EffectFunctionGroup> snapshot;
                lock (groups)
                {
                    // Copying under the lock lets BuildView run unlocked, so a group registered
                    // meanwhile cannot disturb the loop.
                    snapshot = groups.ToList();
                }
                foreach (var group in snapshot)
                {
                    group.BuildView(value.IntValue);
                }
            }
        }
    }
}
