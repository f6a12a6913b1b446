/*
 * Assigner control of Interface regularity that passes each version list it is given to a shared
 * ConsoleVersionDataCache, keyed by the component fixed at construction.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal class DriveTokenBookmarkConverter : AssignerControl
    {
        private readonly ConsoleVersionDataCache cache;
        private readonly VersionedComponent component;

        public DriveTokenBookmarkConverter(VersionedComponent component, string name, ConsoleVersionDataCache cache, int id = 0)
            : base(name, AssignerRegularity.Interface, 0, id)
        {
            this.component = component;
            this.cache = cache;
        }

        public override void Display(ValueEventArgs e)
        {
            // Other event types are ignored. Prepare likewise does nothing.
            var versionArgs = e as VersionListValueEventArgs;
            if (versionArgs != null)
            {
                cache.ProcessReceivedVersions(component, versionArgs.Versions);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }
    }
}
