/*
 * An assigner control registered on the DanteStageBox regularity that passes any version list it
 * is shown to a ConsoleVersionDataCache, filed under the component given at construction.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal class VersionReceiverAssignerControl : PRIRORA.AssignerLib.AssignerControl
    {
        private readonly ConsoleVersionDataCache versionDataCache;
        private readonly VersionedComponent component;

        public VersionReceiverAssignerControl(VersionedComponent component,
            string name,
            ConsoleVersionDataCache versionDataCache,
            int controlIndex = 0)
            : base(name, AssignerRegularity.DanteStageBox, 0, controlIndex)
        {
            this.component = component;
            this.versionDataCache = versionDataCache;
        }

        public override void Display(ValueEventArgs e)
        {
            // Display arguments that are not version lists are ignored.
            var listValue = e as VersionListValueEventArgs;
            if (listValue != null)
            {
                versionDataCache.ProcessReceivedVersions(component, listValue.Versions);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }
    }
}
