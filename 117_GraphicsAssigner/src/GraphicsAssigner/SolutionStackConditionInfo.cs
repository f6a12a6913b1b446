/*
 * Registers effect groups and sends every integer input to all of them through DeployActivity. The
 * function starts with -1 as its display value. The set is locked both when a group is added and
 * when it is read.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsAssigner
{
    internal class SolutionStackConditionInfo : AssignerFunction
    {
        /// <summary>
        /// A HashSet, so registering the same group twice keeps one entry and each group gets one
        /// call per input.
        /// </summary>
        private HashSet<EffectFunctionGroup> mActivities = new HashSet<EffectFunctionGroup>();

        public SolutionStackConditionInfo(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsInt, new IntValueEventArgs(-1),
            InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
        }

        internal void RebuildPluginAndDisconnectNetwork(EffectFunctionGroup fxGroup)
        {
            lock (mActivities)
            {
                mActivities.Add(fxGroup);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs v = e as IntValueEventArgs;
            if (v != null)
            {
                List<EffectFunctionGroup> activeFx;
                // The set is copied under the lock and called outside it. DeployActivity then runs
                // without holding the lock, and adds made meanwhile do not disturb the loop.
                lock (mActivities)
                {
                    activeFx = mActivities.ToList();
                }
                foreach (EffectFunctionGroup a in activeFx)
                {
                    a.DeployActivity(v.IntValue);
                }
            }
        }
    }
}
