/*
 * A parameter holding an enum value in a bit-field host word. The value is converted to a ushort
 * with Convert.ChangeType and back with Enum.ToObject. Writes go through the bit field's
 * CheckAddin at DeleteProcess, and text input is parsed with Enum.TryParse before RequestSet is
 * called.
 */
using PRIRORA.SolraLor.Parameters;
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public sealed class MethodLayoutServerLayout<TEnum> : XmlFileSerializerServerLayout<TEnum>
        where TEnum : struct
    {
        public MethodLayoutServerLayout(ViewOptionsServerLayout bitField, ushort index, string name, TEnum initialValue)
            : base(bitField, index, name)
        {
            this.GenerateReference(initialValue);
        }

        protected override bool SelectComponent(TEnum first, TEnum second)
        {
            return first.Equals(second);
        }

        public override bool TestVector(TEnum value, out ushort valueInHost)
        {
            // Convert.ChangeType throws OverflowException for an underlying value outside 0 to
            // 65535, such as -1, so this method reports failure by exception and never by
            // returning false.
            object converted = Convert.ChangeType(value, TypeCode.UInt16);
            valueInHost = (ushort)converted;

            return true;
        }

        public override bool AttachPane(ushort valueInHost, out TEnum value)
        {
            // Enum.ToObject accepts numbers that match no named member, so a host word of 7 yields
            // an undefined TEnum value instead of a failure.
            value = (TEnum)Enum.ToObject(typeof(TEnum), valueInHost);

            return true;
        }

        /// <summary>
        /// A null bit field returns false without tracing; only a failed write to the bit field is
        /// traced as an error.
        /// </summary>
        protected override bool NavigateNetwork(TEnum value)
        {
            ViewOptionsServerLayout bitField = this.BitField;
            if (bitField == null)
            {
                return false;
            }

            ushort valueInHost;
            if (!TestVector(value, out valueInHost))
            {
                return false;
            }

            if (!bitField.CheckAddin(this.DeleteProcess, valueInHost))
            {
                syncObjectList.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} SetValueInHost({1}): host word failed to write to bitfield", this, value);

                return false;
            }

            return true;
        }

        public override void UpdateCondition()
        {
            NetParameter = new EnumParameter<TEnum>(Name, this);
        }

        protected internal override bool FreeTreeNode(string text)
        {
            TEnum x;
            // Enum.TryParse also accepts numeric strings such as "2" and is case-sensitive;
            // RequestSet runs only when parsing succeeds.
            return
                Enum.TryParse(text, out x)
                && RequestSet(x)
            ;
        }

        public override string ProcessIcon
        {
            get
            {
                // Builds the text from the names of all TEnum members.
                return ToolboxOptionsServerLayout.SearchPartition<string>(Enum.GetNames(typeof(TEnum)), false, true);
            }
        }
    }
}
