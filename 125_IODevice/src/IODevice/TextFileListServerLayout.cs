/*
 * Boolean parameters stored in a bit-field host word. The base maps true to 1 and false to 0,
 * reads any nonzero word as true, and creates a BoolParameter. TextFileLoaderServerLayout writes
 * through the bit field and accepts text input, while ToolboxListServerLayout reports itself
 * read-only and refuses both kinds of write.
 */
using System;

namespace PRIRORA.IODevice
{
    using PRIRORA.SolraLor.Parameters;

    public abstract class TextFileListServerLayout : XmlFileSerializerServerLayout<bool>
    {
        internal TextFileListServerLayout(ViewOptionsServerLayout bitField, ushort index, string name)
            : base(bitField, index, name)
        {
        }

        protected override bool SelectComponent(bool first, bool second)
        {
            return first == second;
        }

        public override bool TestVector(bool value, out ushort valueInHost)
        {
            valueInHost = (ushort)(value ? 1 : 0);

            return true;
        }

        public override bool AttachPane(ushort valueInHost, out bool value)
        {
            // Any nonzero word counts as true, so a host word of 2 reads as true, but writing true
            // back stores 1.
            value = valueInHost != 0;

            return true;
        }

        public override void UpdateCondition()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        public override string ProcessIcon
        {
            get
            {
                return ClientCollectionServerLayout.nextPropStore;
            }
        }
    }

    public sealed class TextFileLoaderServerLayout : TextFileListServerLayout
    {
        public TextFileLoaderServerLayout(ViewOptionsServerLayout bitField, ushort index, string name, bool initialValue)
            : base(bitField, index, name)
        {
            // Only this writable subclass takes an initial value; the read-only one starts with
            // whatever the base holds.
            this.GenerateReference(initialValue);
        }

        /// <summary>
        /// A null bit field returns false without tracing; a failed bit-field write is traced as an
        /// error and also returns false.
        /// </summary>
        protected override bool NavigateNetwork(bool value)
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

        protected internal override bool FreeTreeNode(string text)
        {
            bool b;
            // Boolean.TryParse accepts "true" or "false" in any case with surrounding spaces but
            // rejects "1" or "0"; RequestSet runs only after a successful parse.
            return
                Boolean.TryParse(text, out b)
                && RequestSet(b);
        }
    }

    public sealed class ToolboxListServerLayout : TextFileListServerLayout
    {
        public ToolboxListServerLayout(ViewOptionsServerLayout bitField, ushort index, string name)
            : base(bitField, index, name)
        {
        }

        /// <summary>
        /// Reports read-only to match the two overrides below, which refuse every write attempt.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        protected override bool NavigateNetwork(bool value)
        {
            // only the host can write
            return false;
        }

        protected internal override bool FreeTreeNode(string text)
        {
            // only the host can write
            return false;
        }
    }
}
