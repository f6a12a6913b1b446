/*
 * Pairs an input and an output address as a value compared on both, so instances with equal Input
 * and Output are equal and hash alike.
 */
using System;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    internal sealed class ConditionTreeGroupAttribute : IEquatable<ConditionTreeGroupAttribute>
    {
        public ConditionTreeGroupAttribute()
        {
        }

        public Address Input { get; set; }

        public Address Output { get; set; }

        public bool Equals(ConditionTreeGroupAttribute other)
        {
            if (other == null) return false;
            return Input == other.Input && Output == other.Output;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ConditionTreeGroupAttribute);
        }

        public override int GetHashCode()
        {
            // Multiplying the input hash by 397 before the XOR makes swapped Input and Output
            // usually hash differently.
            return Input.GetHashCode() * 397 ^ Output.GetHashCode();
        }
    }
}
