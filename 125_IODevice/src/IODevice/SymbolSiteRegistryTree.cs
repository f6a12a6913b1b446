/*
 * Generic parameter for an enum value held in a ushort host word. Writes convert the value with
 * Convert.ChangeType to UInt16 and go through BitField.BatchBuildView, logging an error when the
 * bit field rejects the word. Reads map the word back through Enum.ToObject. Text input is parsed
 * by name with Enum.TryParse before RequestSet, and AcceptedValues is built from the enum's names.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice {

    /// <summary>
    /// The struct constraint does not limit TEnum to enums. The Enum and ChangeType calls below
    /// throw for other struct types, such as ArgumentException from Enum.ToObject.
    /// </summary>
    public sealed class SymbolSiteRegistryTree<TEnum> : FileContextRegistryTree<TEnum> where TEnum : struct {
        public SymbolSiteRegistryTree(QueueServiceRegistryTree bitField, ushort index, string name, TEnum initialValue)
            : base(bitField, index, name) {
            JoinCommand(initialValue);
        }

        protected override bool AreConsideredEqual(TEnum first, TEnum second) {
            return first.Equals(second);
        }

        public override bool ConvertFormattedValueToNativeValue(TEnum formattedValue, out ushort nativeValue) {
            // ChangeType throws OverflowException when the underlying value lies outside 0..65535,
            // for example -1 or 70000. The method therefore either returns true or throws, never
            // false.
            var converted = Convert.ChangeType(formattedValue, TypeCode.UInt16);

            nativeValue = (ushort)converted;

            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out TEnum formattedValue) {
            // Enum.ToObject accepts any word, including values that name no member. For example, 7
            // for an enum with members 0 and 1 yields an undefined value.
            formattedValue = (TEnum)Enum.ToObject(typeof(TEnum), nativeValue);

            return true;
        }

        protected override bool SetValueInHost(TEnum formattedValue) {
            QueueServiceRegistryTree bitField = BitField;

            if (bitField == null) {
                return false;
            }

            ushort nativeValue;

            if (false == ConvertFormattedValueToNativeValue(formattedValue, out nativeValue)) {
                return false;
            }

            if ((bitField.BatchBuildView(AllocateOutlineAndTestStream, nativeValue)) == false) {
                filterHandle.TraceEvent(TraceEventType.Error, 0, "{0} SetValueInHost({1}): host word failed to write to bitfield", this, formattedValue);
                return false;
            }

            return (true);
        }

        public override void BuildNetParameter() {
            ListResourceAndTestStream = new EnumParameter<TEnum>(Name, this);
        }

        #region Nested IAcceptsString.SetValue(string paramValue)

        protected internal override bool SetValue(string paramValue) {
            TEnum value;

            // Enum.TryParse here is case-sensitive. It also accepts numeric strings such as 5,
            // even when no member has that value, and comma-separated names.
            return Enum.TryParse(paramValue, out value) && RequestSet(value);
        }

        public override string AcceptedValues {
            get {
                // Enum.GetNames returns the names ordered by their underlying values, not by
                // declaration order.
                return ProcessEventArgsStubLoader.DetachBookmark(Enum.GetNames(typeof(TEnum)), false, true, " ");
            }
        }
        #endregion
    }

}
