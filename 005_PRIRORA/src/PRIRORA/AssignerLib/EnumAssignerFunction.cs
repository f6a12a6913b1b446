/*
 * Enum-valued assigner functions. The abstract base keeps an optional array of valid enum entries,
 * copies it into EnumPrepareEventArgs on every collation, and can push an enum value to displays.
 * The event subclass hands each enum input of the matching type to a callback.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib {
    public abstract class EnumAssignerFunction<TEnum> : DisableableAssignerFunction
        where TEnum : struct, Enum {

        /// <summary>
        /// Null when no validEntries were given; UpdateValidEnumEntriesAndValue replaces it as a
        /// whole.
        /// </summary>
        TEnum[] validEnumEntries;


        protected EnumAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, TEnum initialValue, TEnum[] validEntries = null) : base(name, regularity, regular, index, DisplayAs.DisplayAsEnum, EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(initialValue), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green) {
            validEnumEntries = validEntries;
        }
        protected override void CollatePrepareData() {
            // The prepare object is created only on the first collation; later collations reuse it
            // and overwrite its entries.
            if (PrepareData == null) {
                PrepareData = new EnumPrepareEventArgs<TEnum>();
            }
            (PrepareData as EnumPrepareEventArgs<TEnum>).ValidEnumEntries = validEnumEntries;
            base.CollatePrepareData();
        }

        public void SendEnumValueToDisplays(TEnum valueToSend) {
            SendToDisplays(EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(valueToSend));
        }
        public void UpdateValidEnumEntriesAndValue(TEnum[] newValidEntries, TEnum? newDisplayValue) {
            validEnumEntries = newValidEntries;
            // The field is set first so that the re-prepare collates the new entries; a null
            // display value then sends nothing.
            PrepareAgainNoDisplay();
            if (newDisplayValue != null) {
                SendEnumValueToDisplays(newDisplayValue.Value);
            }
        }
    }

    public class EventEnumAssignerFunction<TEnum> : EnumAssignerFunction<TEnum>
        where TEnum : struct, Enum {
        private readonly Action<TEnum> action;

        public EventEnumAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, TEnum initialValue, Action<TEnum> action) : base(name, regularity, regular, index, initialValue) {
            this.action = action;
        }
        protected internal override void Input(ValueEventArgs e) {
            var typedValue = e as EnumValueEventArgs<TEnum>;
            // Input of any other type, or null, is dropped without calling the action.
            if (typedValue != null) {
                action(typedValue.EnumValue);
            }
        }
    }
}
