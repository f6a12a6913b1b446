/*
 * Pairs an input and an output Address as a value-like key: two instances are equal when both
 * addresses match under Address's == operator, and the hash mixes both.
 */
using System;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    internal sealed class SymbolFactoryBuilderType : IEquatable<SymbolFactoryBuilderType>
    {
        private Address input;

        private Address output;

        public SymbolFactoryBuilderType()
        {
        }

        public Address Input
        {
            get
            {
                return input;
            }
            set
            {
                input = value;
            }
        }

        public Address Output
        {
            get
            {
                return output;
            }
            set
            {
                output = value;
            }
        }

        public bool Equals(SymbolFactoryBuilderType other)
        {
            // A null argument is never equal, and this includes any other type passed in through
            // Equals(object).
            if (other == null)
            {
                return false;
            }
            return Input == other.Input && Output == other.Output;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SymbolFactoryBuilderType);
        }

        public override int GetHashCode()
        {
            Address inputAddress = Input;
            // Multiplying the input hash by 397 before the XOR means swapping input and output
            // does not always give the same hash.
            return (inputAddress.GetHashCode() * 397) ^ Output.GetHashCode();
        }
    }
}
