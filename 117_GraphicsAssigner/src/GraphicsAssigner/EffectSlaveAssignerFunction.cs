using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Functions added from the addins xml file
    /// </summary>
    internal class EffectSlaveAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Set of EffectFunctionGroup that this digital output represents
        /// </summary>        
        private HashSet<EffectFunctionGroup> m_EffectGroups = new HashSet<EffectFunctionGroup>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Function name</param>
        /// <param name="regularity">Function regularity</param>
        /// <param name="regular">Function regular</param>
        /// <param name="index">Index or adapter index for multi channel grouped functions</param>
        public EffectSlaveAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsInt, new IntValueEventArgs(-1), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
        {
        }

        /// <summary>
        /// Add effect function group to list
        /// </summary>
        /// <param name="group">Effect function group</param>
        internal void AddRef(EffectFunctionGroup group)
        {
            // The group set is locked here and in Input, so groups can be added while hardware
            // values arrive.
            lock (m_EffectGroups)
            {
                m_EffectGroups.Add(group);
            }
        }

        /// <summary>
        /// Called when value is received from hardware
        /// </summary>
        /// <param name="e">Value from hardware</param>
        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs valueArgs = e as IntValueEventArgs;
            if(valueArgs!=null)
            {
                List<EffectFunctionGroup> addinEffectGroups;
                lock (m_EffectGroups)
                {
                    // The set is copied under the lock so the group calls are made without holding
                    // it.
                    addinEffectGroups = m_EffectGroups.ToList();
                }

                foreach (EffectFunctionGroup addin in addinEffectGroups)
                {
                    // Every registered group gets the same value.
                    addin.UncheckGroup(valueArgs.IntValue);
                }
            }
        }
    }
}
