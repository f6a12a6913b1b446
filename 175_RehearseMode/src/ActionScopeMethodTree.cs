/*
 * Pairs an input Address with an output Address and compares pairs by value, so two instances with
 * the same endpoints are equal and hash alike.
 */
using System;
using System.Collections.Concurrent;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    internal sealed class ActionScopeMethodTree : IEquatable<ActionScopeMethodTree>
    {
        public ActionScopeMethodTree() { }

        /// <summary>
        /// Backs Input despite its name, and the next field backs Output.
        /// </summary>
        private Address outputCollection;
        private Address childWrapper;

        public Address Input
        {
            get => outputCollection;
            set => outputCollection = value;
        }

        public Address Output
        {
            get => childWrapper;
            set => childWrapper = value;
        }

        /// <summary>
        /// Equal only when both endpoints match under Address's == operator, and a null argument
        /// gives false.
        /// </summary>
        public bool Equals(ActionScopeMethodTree other)
        {
            if (other == null)
            {
                return false;
            }

            return Input == other.Input && Output == other.Output;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ActionScopeMethodTree);
        }

        public override int GetHashCode()
        {
            // Multiplying Input's hash by 397 before the XOR keeps a swapped pair (A,B) versus
            // (B,A) from always hashing the same.
            return (Input.GetHashCode() * 397) ^ Output.GetHashCode();
        }
    }
}
