/*
 * Adapts a version cache to the assigner control interface. Each control is tied to one versioned
 * component, and when it is displayed a version list event it passes the list to the cache's
 * ProcessReceivedVersions for that component. Other event types and Prepare calls do nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    class VersionCacheAssignerControl : AssignerControl
    {
	    private readonly VersionedComponent component;
	    private readonly ConsoleVersionDataCache cache;

        public VersionCacheAssignerControl(VersionedComponent component, string name,
            ConsoleVersionDataCache cache, int index = 0)
            : base(name, AssignerRegularity.PathSelectMemory, 0, index)
        {
	        this.component = component;
	        this.cache = cache;
        }

        public override void Display(ValueEventArgs e)
        {
            var name = e as VersionListValueEventArgs;
            if (name != null)
                cache.ProcessReceivedVersions(component, name.Versions);
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }
    }
}
