/*
 * Wraps a 64-bit owner value with value equality and a hexadecimal ToString.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Ownership
{
    [Annotations.VersionOneFeature]
    public sealed class OwnerId : IEquatable<OwnerId>
    {
        public readonly ulong Value;

        public OwnerId(ulong value)
        {
            Value = value;
        }

        /// <summary>
        /// Leaves Value at its default of 0, so None equals new OwnerId(0).
        /// </summary>
        private OwnerId()
        {
        }

        public static readonly OwnerId None = new OwnerId();

        public bool Equals(OwnerId other)
        {
            if (other == null)
                return false;

            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OwnerId;

            return Equals(other);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            // Format x8 pads to at least eight lowercase hex digits, e.g. 255 prints as 000000ff,
            // while values needing more digits print in full.
            return Value.ToString("x8");
        }

    }
}
