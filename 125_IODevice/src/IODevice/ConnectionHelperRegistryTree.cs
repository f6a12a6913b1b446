/*
 * Lets an enum serve as a parameter value by using TEnum as both native and formatted type, so
 * both conversions copy the value and always report success. Text reaches the value through
 * SetValue, which parses it and then requests the set.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /* SolraLorParameter for working around the lack-of-enum capability of the SolraLor
     * mechanism. */
    public abstract class ConnectionHelperRegistryTree<TEnum> : MemoryEditorRegistryTree<TEnum, TEnum> where TEnum : struct
    {
        /// <summary>
        /// Because this field is static in a generic class, it is built once per TEnum from that
        /// type's member names. A TEnum that is not an enum makes GetNames throw when the type
        /// initializes.
        /// </summary>
        private static readonly string acceptedValues = ProcessEventArgsStubLoader.DetachBookmark(System.Enum.GetNames(typeof(TEnum)), false, true, " ");

        protected ConnectionHelperRegistryTree(DialogTokenRegistryTree w)
            : base(w)
        {
        }

        protected internal override bool SetValue(string paramValue)
        {
            TEnum formattedValue;
            // Enum.TryParse is case-sensitive here and also accepts numeric text. When parsing
            // fails, && skips RequestSet and false is returned.
            return System.Enum.TryParse(paramValue, out formattedValue) && RequestSet(formattedValue);
        }

        public override string AcceptedValues
        {
            get { return acceptedValues; }
        }

        protected override bool AreConsideredEqual(TEnum first, TEnum second)
        {
            return first.Equals(second);
        }

        public override bool ConvertFormattedValueToNativeValue(TEnum formattedValue, out TEnum nativeValue)
        {
            nativeValue = formattedValue;
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(TEnum nativeValue, out TEnum formattedValue)
        {
            formattedValue = nativeValue;
            return true;
        }
    }
}
