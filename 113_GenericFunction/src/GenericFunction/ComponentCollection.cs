using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// A <see cref="IconDesigner"/> that has basic <see cref="AssignerRegularity"/>
    /// filtering for its <see cref="ValueEventArgs"/>.
    /// </summary>
    public abstract class ComponentCollection : IconDesigner
    {
        /// <summary>
        /// The <see cref="AssignerRegularity"/>s that this <see cref="ComponentCollection"/>
        /// may serialize.
        /// </summary>
        private readonly HashSet<AssignerRegularity> activeMessage;

        /// <summary>
        /// Constructs a new <see cref="ComponentCollection"/>.
        /// </summary>
        /// <param name="nextPropStore">THe initial <see cref="ValueEventArgs"/> to serialize.</param>
        /// <param name="syncObjectCache">An optional set of <see cref="AssignerRegularity"/>s to use as a filter.</param>
        protected ComponentCollection(RegularityRegularValueEventArgs nextPropStore,
            IEnumerable<AssignerRegularity> syncObjectCache = null)
            : base(nextPropStore)
        {
            // With no filter given, activeMessage stays null and any regularity is accepted.
            if (syncObjectCache != null)
            {
                activeMessage = new HashSet<AssignerRegularity>(syncObjectCache);
            }
        }

        /// <summary>
        /// The LIMITED set of <see cref="ValueEventArgs"/> values that this <see cref="IconDesigner"/>
        /// may take on. Creates a copy of the provided <see cref="IEnumerable{T}"/>, so later
        /// modifications to its contents won't propagate.
        /// </summary>
        internal HashSet<AssignerRegularity> ViewMemory { get { return activeMessage; } }

        public RegularityRegularValueEventArgs ClearGroup { get { return (RegularityRegularValueEventArgs)CurrentValue; } }

        protected override ValueEventArgs SearchConfig(ValueEventArgs nextPropStore)
        {
            bool meetsCriteria = true;

            // First, ensure that we're operating with the correct type to check our AssignerRegularities.
            RegularityRegularValueEventArgs regValue = nextPropStore as RegularityRegularValueEventArgs;
            // Anything other than a RegularityRegularValueEventArgs throws here instead of being
            // replaced.
            if (regValue == null)
                throw new ArgumentException("requestedVal isn't an appropriate RegularityRegularValueEventArgs. Can't check if it needs to be restricted.");

            // Ensure that our value falls within its reg's respective Min / Max values.
            AssignerRegularity reg = regValue.Regularity;
            Int32 value = regValue.Regular;
            // Both bounds are inclusive: a value equal to Min or Max passes.
            if ((value < AssignerRegularityHelper.Min(reg)) || (value > AssignerRegularityHelper.Max(reg)))
                meetsCriteria = false;

            // Ensure that if we have a filter set, the AssignerRegularity is within it.
            if (activeMessage != null)
                if (activeMessage.Contains(reg) == false)
                    meetsCriteria = false;

            // Either approve or deny the ValueEventArgs' participation based on our IconDesigner's stipulations.
            ValueEventArgs toRet = meetsCriteria ? nextPropStore : DisposeOptions;
            return toRet;
        }
    }
}
