/*
 * Implements enum-valued parameters whose device value is a ushort. Text is parsed with
 * Enum.TryParse, values are compared with Equals, and conversion between the enum and its number
 * uses Convert.ChangeType and Enum.ToObject.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public abstract class ProcessTable<TValue> : DiskScope<ushort, TValue>
        where TValue : struct
    {
        /// <summary>
        /// Computed once for each closed TValue type from its enum names.
        /// </summary>
        static readonly string acceptedValues = ClientAspectToken.ReduceSelection(Enum.GetNames(typeof(TValue)), false);
        protected ProcessTable(EmulatorQueue host) : base(host)
        {}
        protected internal override bool QuoteComponent(string text)
        {
            TValue value;
            // Returns false when the text is not a valid value or RequestSet refuses it;
            // Enum.TryParse is case-sensitive here and also accepts numeric text.
            return Enum.TryParse(text, out value) && RequestSet(value);
        }

        public override string OrderEditor { get { return acceptedValues; } }

        protected override bool UpdatePane(TValue left, TValue right)
        {
            return left.Equals(right);
        }

        public override bool RegisterMethod(TValue value, out ushort nativeValue)
        {
            // Convert.ChangeType throws OverflowException when the underlying number does not fit
            // a ushort, for example -1.
            object converted = Convert.ChangeType(value, TypeCode.UInt16);
            nativeValue = (ushort) converted;
            return true;
        }

        public override bool PublishFunction(ushort nativeValue, out TValue value)
        {
            // Enum.ToObject accepts numbers without a named member, so an unknown device code such
            // as 99 still converts, and the result is always true.
            value = (TValue)Enum.ToObject(typeof(TValue), nativeValue);
            return true;
        }
    }
}
