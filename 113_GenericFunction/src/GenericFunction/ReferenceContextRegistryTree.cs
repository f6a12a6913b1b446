/*
 * Enum-valued back-end that can restrict its values to a fixed set of entries. NavigateMemory runs
 * before values are deployed or displayed and swaps any value outside that set for the initial
 * value. When no set is given, every value passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class ReferenceContextRegistryTree<TEnum> : DeploymentTokenRegistryTree where TEnum : struct
    {
        private readonly TEnum[] validEntries;

        protected ReferenceContextRegistryTree(EnumValueEventArgs<TEnum> initialValue, IEnumerable<TEnum> validEntries = null)
            : base(initialValue)
        {
            // The entries are copied into an array, so later changes to the source sequence have
            // no effect.
            if (validEntries != null) { 
                this.validEntries = validEntries.ToArray();
            }
        }

        internal TEnum[] EnablePage => validEntries;

        /// <summary>
        /// Get your enum args thru this!
        /// </summary>
        public EnumValueEventArgs<TEnum> DisconnectReference => (EnumValueEventArgs<TEnum>) CurrentValue;

        protected override ValueEventArgs NavigateMemory(ValueEventArgs value)
        {
            if (validEntries == null)
                return value;
            var enumArgs = value as EnumValueEventArgs<TEnum>;
            // With a restriction set, args that are not of this enum type throw instead of passing
            // through.
            if (enumArgs == null)
                throw new ArgumentException("requestedVal isn't an appropriate EnumValueEventArgs. Can't check if it needs to be restricted.");
            // Example: with entries {A, B} and initial value C, an incoming B passes while D
            // becomes C, even though C itself is outside the set.
            return validEntries.Contains(enumArgs.EnumValue) ? value : GenerateSolution;
        }
    }
}
