/*
 * Writable boolean parameter. The constructor seeds an initial value through JoinCommand,
 * SetValueInHost writes the converted word into the bit field, and SetValue parses text and
 * forwards it to RequestSet.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IODevice {
    public sealed class MenuEventArgsRegistryTree : DomainResolverRegistryTree {
        public MenuEventArgsRegistryTree(QueueServiceRegistryTree bitField, ushort index, string name, bool initialValue)
            : base(bitField, index, name) {
            JoinCommand(initialValue);
        }

        /// <summary>
        /// Returns false without writing when BitField is null or conversion fails. When the bit
        /// field rejects the word, it logs an error through filterHandle and returns false, so true
        /// means BatchBuildView accepted the write.
        /// </summary>
        protected override bool SetValueInHost(bool formattedValue) {
            var bitField = BitField;

            if (bitField == null) {
                return false;
            }

            ushort nativeValue;

            if (!ConvertFormattedValueToNativeValue(formattedValue, out nativeValue)) {
                return false;
            }

            if (!bitField.BatchBuildView(AllocateOutlineAndTestStream, nativeValue)) {
                filterHandle.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 
                    0, 
                    "{0} SetValueInHost({1}): host word failed to write to bitfield", 
                    this,
                    formattedValue
                );

                return false;
            }

            return true;
        }

        protected internal override bool SetValue(string paramValue) {
            bool value;

            // bool.TryParse accepts True or False in any letter case, ignoring surrounding
            // whitespace. Other text such as 1 or yes returns false without calling RequestSet.
            return bool.TryParse(paramValue, out value) && RequestSet(value); 
        }
    }
}
