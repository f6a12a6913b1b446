/*
 * Immutable value that identifies a rack by type and number. It compares by both fields, so it can
 * be compared with == or used as a hash key.
 */
using System;

namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    public readonly struct RackTypeAndNumber : IEquatable<RackTypeAndNumber>
    {
        public RackTypeAndNumber(RackType rackType, int rackNumber)
        {
            RackType = rackType;
            RackNumber = rackNumber;
        }

        /// <summary>
        /// Maps a single regular number to a rack: 0 becomes Centre rack 1, and any other value n
        /// becomes Channel rack n; for example, 3 gives Channel:3. Negative values are kept as they
        /// are.
        /// </summary>
        public RackTypeAndNumber(int regular)
        {
            if (regular == 0)
            {
                RackType = RackType.Centre;
                RackNumber = 1;
            }
            else
            {
                RackType = RackType.Channel;
                RackNumber = regular;
            }
        }

        public RackType RackType { get; }
        public Int32 RackNumber { get; }

        /// <summary>
        /// XORs the type byte with the number; for example, Channel (2) with 5 gives 7. Equal
        /// values always hash alike, but unequal ones can collide, as Centre:1 (1^1) and Unknown:0
        /// both give 0.
        /// </summary>
        public override int GetHashCode()
            => (byte) RackType ^ RackNumber;

        public override bool Equals(object obj)
            => obj is RackTypeAndNumber ? Equals((RackTypeAndNumber) obj) : false;

        public bool Equals(RackTypeAndNumber other)
        {
            if (RackType != other.RackType)
                return false;
            return RackNumber == other.RackNumber;
        }

        public static bool operator ==(RackTypeAndNumber left, RackTypeAndNumber right)
            => left.Equals(right);

        public static bool operator !=(RackTypeAndNumber left, RackTypeAndNumber right)
            => !(left == right);

        /// <summary>
        /// Formats as type and number, for example "Centre:1".
        /// </summary>
        public override string ToString() => $"{RackType}:{RackNumber}";
    }
}
