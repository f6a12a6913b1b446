/*
 * Adds an optional selected item and a count of selectable items to a custom-string LED event. The
 * constructor checks that the two are set together and that the selection does not exceed the
 * count. Equality and hashing then extend the base class's with both numbers.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Extends the CustomStringLedValueEventArgs class with members for selected item and number of selectable items
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class HostedPluginLedValueEventArgs : CustomStringLedValueEventArgs
    {
        //-----------------------------------------------------------------------------------------
        // Fields
        //-----------------------------------------------------------------------------------------

        [DataMember, ProtoMember(1)]
        public readonly int? SelectedItemNumber;

        /// <summary>
        /// The constructor's first check pairs this with SelectedItemNumber, so both are set or
        /// both are null; both fields are readonly after construction.
        /// </summary>
        [DataMember, ProtoMember(2)]
        public readonly int? NumberOfSelectableItems;

        //-----------------------------------------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------------------------------------

        public HostedPluginLedValueEventArgs(
            LedStatus ledStatus,
            string displayString,
            int? selectedItemNumber = null,
            int? numberOfSelectableItems = null,
            LedColourType mainColour = LedColourType.NotSet,
            LedColourType altColour = LedColourType.NotSet) : base(ledStatus, displayString, mainColour, altColour)
        {
            // Both or neither
            PriroraAssert.Assert(!selectedItemNumber.HasValue == !numberOfSelectableItems.HasValue,
                "SelectedItemNumber and NumberOfSelectableItems must both be null or set.");

            // Reads numberOfSelectableItems.Value only when a selection is given, relying on the
            // pairing checked just above. The bound is inclusive: 3 of 3 passes, 4 of 3 fails.
            PriroraAssert.Assert(!selectedItemNumber.HasValue || selectedItemNumber.Value <= numberOfSelectableItems.Value,
                "SelectedItemNumber must be less than NumberOfSelectableItems.");

            SelectedItemNumber = selectedItemNumber;
            NumberOfSelectableItems = numberOfSelectableItems;
        }

        /// <summary>
        /// Default constructor for proto serialisation.  Do not use me!
        /// </summary>
        public HostedPluginLedValueEventArgs()
        {
        }

        //-----------------------------------------------------------------------------------------

        public override string ToString()
        {
            // Invariant culture keeps the numbers free of locale formatting, and a missing value
            // prints as null, e.g. SelectedItemNumber:(2) NumberOfSelectableItems: (5).
            return base.ToString() +
                   "SelectedItemNumber:(" +
                   (SelectedItemNumber?.ToString(CultureInfo.InvariantCulture) ?? "null") +
                   ") NumberOfSelectableItems: (" +
                   (NumberOfSelectableItems?.ToString(CultureInfo.InvariantCulture) ?? "null") +
                   ")";
        }

        //-----------------------------------------------------------------------------------------

        public bool Equals(HostedPluginLedValueEventArgs other)
        {
            if (other == null)
                return false;

            if (other.GetType() != GetType())
                return false;

            // Nullable == is true for two nulls and false for null against 0, so an unset pair
            // differs from an explicit 0 and 0.
            return 
                SelectedItemNumber == other.SelectedItemNumber &&
                NumberOfSelectableItems == other.NumberOfSelectableItems &&
                base.Equals(other);
        }

        //-----------------------------------------------------------------------------------------

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            return Equals(obj as HostedPluginLedValueEventArgs);
        }

        //-----------------------------------------------------------------------------------------

        public override int GetHashCode()
        {
            // GetValueOrDefault maps null to 0, so selection 2 of 5 hashes as 2 ^ 5 = 7 combined
            // with the base hash; null/null and 0/0 hash alike, which is allowed because Equals
            // still tells them apart.
            return (SelectedItemNumber.GetValueOrDefault()) ^
                   (NumberOfSelectableItems.GetValueOrDefault()) ^
                   base.GetHashCode();
        }
    }
}
