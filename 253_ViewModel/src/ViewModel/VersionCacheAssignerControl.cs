/*
 * Forwards version lists delivered to an assigner control on the MadiIo regularity, regular 0 and
 * the given index, into a shared ConsoleVersionDataCache under one fixed component. Other value
 * arguments are ignored, and Prepare does nothing.
 */
namespace ViewModel
{
    using PRIRORA.ViewModel.Versioning;

    internal class VersionCacheAssignerControl : PRIRORA.AssignerLib.AssignerControl
    {
        private readonly
            PRIRORA.ViewModel.Versioning.VersionedComponent component;

        private readonly ConsoleVersionDataCache cache;

        public VersionCacheAssignerControl(
            PRIRORA.ViewModel.Versioning.VersionedComponent versionedComponent,
            string label,
            ConsoleVersionDataCache cache,
            int index = 0) : base(label, PRIRORA.NetworkTypes.AssignerRegularity.MadiIo, 0, index)
        {
            component = versionedComponent;
            this.cache = cache;
        }

        public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Only VersionListValueEventArgs carry versions; any other argument type is dropped.
            var versionArgs = e as PRIRORA.NetworkTypes.VersionListValueEventArgs;
            if (versionArgs != null)
            {
                cache.ProcessReceivedVersions(component, versionArgs.Versions);
            }
        }

        public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e)
        {
        }
    }
}
