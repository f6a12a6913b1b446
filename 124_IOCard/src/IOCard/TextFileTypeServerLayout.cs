/*
 * Handles the gain-offset parameter over a set of boolean switches: EnableLine subscribes to each
 * switch so that any change triggers GenerateFile, and ChangeAction reports whether a switch is
 * currently on.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IOCard
{
    internal sealed class TextFileTypeServerLayout : OutlineResolverServerLayout
    {
        public TextFileTypeServerLayout(ReferenceSerializerServerLayout nextPropStore)
            : base(nextPropStore)
        { }

        public override string Name
        {
            get { return DomainInfoServerLayout.GainOffset.ToString(); }
        }

        protected override void EnableLine(XmlFileTypeServerLayout<bool> nextPropStore)
        {
            nextPropStore.ValueUpdated += (UpdateQueue);
        }

        protected override bool ChangeAction(XmlFileTypeServerLayout<bool> nextPropStore)
        {
            return nextPropStore.FormattedValue;
        }

        private void UpdateQueue(
            object nextPropStore,
            EventArgs syncObjectCache)
        {
            GenerateFile();
        }
    }
}
