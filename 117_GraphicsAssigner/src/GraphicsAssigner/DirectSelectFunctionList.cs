/*
 * Fans out one integer input to a set of effect function groups: each group added through
 * AddFunctionGroup is told to join the registry given by the received value.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Manages a list of direct select assigner functions.
    /// </summary>
    internal class DirectSelectFunctionList : AssignerFunction
    {
        /// <summary>
        /// A set, so adding the same group twice keeps one entry; it is locked because groups can
        /// be added while input is being handled.
        /// </summary>
        private HashSet<EffectFunctionGroup> functionGroups = new HashSet<EffectFunctionGroup>();

        public DirectSelectFunctionList(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.Invalid, new IntValueEventArgs(-1), InputValidity.External, OutputValidity.External,
                DisplayUnits.Displays, LedColourType.NoLed, true)
        { }

        // ReSharper disable once UnusedMember.Global
        internal void AddFunctionGroup(EffectFunctionGroup functionGroup)
        {
            lock (functionGroups)
                functionGroups.Add(functionGroup);
        }

        #region Overrides

        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs re = e as IntValueEventArgs;

            if (re != null)
            {
                List<EffectFunctionGroup> directSelectFunctions;
                // The set is copied under the lock and the groups are called after it is released,
                // so a group added meanwhile cannot break the enumeration and no lock is held
                // during JoinRegistry.
                lock (functionGroups)
                    directSelectFunctions = functionGroups.ToList();
                foreach (EffectFunctionGroup directSelectFunction in directSelectFunctions)
                    directSelectFunction.JoinRegistry(re.IntValue);
            }
        }

        #endregion Overrides
    }
}
