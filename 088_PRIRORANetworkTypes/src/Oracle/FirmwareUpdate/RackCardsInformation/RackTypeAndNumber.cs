/*
 * Identifies a rack by its type and number, with value equality over both parts and ToString
 * printing type:number. A second constructor derives the rack from a single regular value.
 */
using System;

namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate.RackCardsInformation
{
    public readonly struct RackTypeAndNumber : IEquatable<RackTypeAndNumber>
    {
        public RackType RackType { get; }
        public int RackNumber { get; }
    
        public RackTypeAndNumber(RackType rackType, int rackNumber)
        {
            RackType = rackType;
            RackNumber = rackNumber;
        }

        /// <summary>
        /// Regular 0 maps to centre rack 1; any other value, negative ones included, maps to the
        /// channel rack with that number, so regular 5 gives Channel:5.
        /// </summary>
        public RackTypeAndNumber (int regular)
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

        #region Equality members

        public override int GetHashCode()
        {
            // Casting the type to byte and XOR-ing it with the number can give different racks the
            // same hash; Equals still tells them apart.
            return (byte)RackType ^ RackNumber;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RackTypeAndNumber)) return false;
            return Equals((RackTypeAndNumber)obj);
        }

        public bool Equals(RackTypeAndNumber other)
        {
            if (RackType != other.RackType) return false;
            return RackNumber == other.RackNumber;
        }

        public static bool operator ==(RackTypeAndNumber left, RackTypeAndNumber right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RackTypeAndNumber left, RackTypeAndNumber right)
        {
            return !(left == right);
        }
        #endregion

        public override string ToString()
        {
            return $"{RackType}:{RackNumber}";
        }
    }
}
