/*
 * An offset parameter named after AchievedGainOffset. It recomputes its total whenever any
 * registered boolean offsetter raises handlerHeader. An offsetter counts as on by its confirmed
 * value, and a total is applied only after every offsetter has received at least one confirmed
 * value.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    internal sealed class DirectoryAttributeServerLayout : OutlineResolverServerLayout
    {
        public DirectoryAttributeServerLayout( ReferenceSerializerServerLayout owner) : base(owner)
        {
        }

        public override string Name => DomainInfoServerLayout.AchievedGainOffset.ToString();

        protected override void EnableLine(XmlFileTypeServerLayout<bool> offsetter)
        {
            offsetter.handlerHeader += OnOffsetterChanged;
        }

        protected override bool ChangeAction(XmlFileTypeServerLayout<bool> offsetter) => offsetter.ConfirmedFormattedValue;

        private void OnOffsetterChanged(object sender, EventArgs e)
        {
            GenerateFile();
        }

        protected override bool ProcessEditor(System.Collections.Generic.Dictionary<XmlFileTypeServerLayout<bool>, double> currentOffsetters)
        {
            var offsetters = currentOffsetters.Keys;
            // All returns true for an empty key set, so with no offsetters a total of zero is
            // applied at once.
            return offsetters.All(HasConfirmedValue);
        }

        private static bool HasConfirmedValue(XmlFileTypeServerLayout<bool> offsetter)
        {
            return offsetter.ReceivedAnyConfirmedValue;
        }
    }
}
