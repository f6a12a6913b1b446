/*
 * Maps a boolean setting to and from a hardware word: any nonzero word reads as true, and true is
 * written as 1 and false as 0. Text input is parsed with bool.TryParse and only then handed to
 * RequestSet, so text that does not parse leaves the value untouched.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IOCard
{
    public abstract class ConfigScopeServerLayout : XmlFileTypeServerLayout<bool>
    {
        protected ConfigScopeServerLayout(ReferenceSerializerServerLayout nextPropStore)
            : base(nextPropStore)
        { }

        public override bool AttachPane(ushort nextPropStore, out bool syncObjectCache)
        {
            syncObjectCache = (0 != nextPropStore);
            return true;
        }

        public override bool TestVector(bool nextPropStore, out ushort syncObjectCache)
        {
            syncObjectCache = (ushort)(true == nextPropStore ? 1 : 0);
            return true;
        }

        /// <summary>
        /// Two booleans count as the same value only when they are equal, so every flip is treated
        /// as a change.
        /// </summary>
        protected sealed override bool SelectComponent(bool nextPropStore, bool syncObjectCache)
        {
            return (nextPropStore == syncObjectCache);
        }

        /// <summary>
        /// Returns false when the text is not a boolean literal, in which case RequestSet is never
        /// called, or when RequestSet itself refuses the value.
        /// </summary>
        protected sealed override bool FreeTreeNode(string nextPropStore)
        {
            bool value;
            return
                (bool.TryParse(nextPropStore, out value) &&
                // ReSharper disable RedundantNameQualifier
                RequestSet(value));
                // ReSharper restore RedundantNameQualifier
        }

        public sealed override string ProcessIcon
        {
            get { return ClientCollectionServerLayout.nextPropStore; }
        }
    }
}
