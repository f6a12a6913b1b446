/*
 * Receives an integer selection and passes it to every registered effect function group through
 * UpdateView. Groups register through SaveDialogAndJoinDirectory. The base is given an initial
 * integer value of -1.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsAssigner
{
    /// <summary>
    ///     Displays the currently selected menu item in a BusSelect2
    /// </summary>
    internal class PaneResolverMemoryResolver : AssignerFunction
    {
        /// <summary>
        ///     creates a new BusSelectSelectedIndexFunction with a blank display
        /// </summary>
        public PaneResolverMemoryResolver(string name, AssignerRegularity regularity, int regular, int index)
            : base(
                name, 
                regularity, 
                regular, 
                index, 
                DisplayAs.DisplayAsInt, 
                new IntValueEventArgs(-1),
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet){}

        /// <summary>
        /// A set, so a group registered twice is kept once and is updated only once per input.
        /// </summary>
        private HashSet<EffectFunctionGroup> effectGroups = new HashSet<EffectFunctionGroup>();

        internal void SaveDialogAndJoinDirectory(EffectFunctionGroup group)
        {
            lock (effectGroups)
            {
                effectGroups.Add(group);
            }
        }

        /// <summary>
        /// Handles input received by this function.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Values that are not integers are ignored.
            if (e is IntValueEventArgs intValue)
            {
                var activeList = new List<EffectFunctionGroup>();
                lock (effectGroups)
                {
                    // The set is copied under the lock and the groups are updated outside it.
                    // UpdateView therefore runs without the lock held, and a group added meanwhile
                    // does not disturb the loop.
                    activeList = effectGroups.ToList();
                }
                foreach (var p in activeList) p.UpdateView(intValue.IntValue);
            }

        }
    }
}
