/*
 * Adapts an assigner control on the VersionData regularity to a version cache. Display passes
 * version lists from VersionListValueEventArgs to the cache's ProcessReceivedVersions under the
 * given component and ignores other argument types; Prepare does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    #region Versioning

    internal class ContextInfoDatabaseEditor : AssignerControl
    {
        private readonly ConsoleVersionDataCache versionDataCache;
        private readonly VersionedComponent component;

        public ContextInfoDatabaseEditor(VersionedComponent component, string name, ConsoleVersionDataCache versionDataCache,
            int index = 0)
            : base(name, AssignerRegularity.VersionData, 0, index)
        {
            this.component = component;
            this.versionDataCache = versionDataCache;
        }

        public override void Display(ValueEventArgs e)
        {
            VersionListValueEventArgs versionArgs = e as VersionListValueEventArgs;
            if (versionArgs != null)
            {
                versionDataCache.ProcessReceivedVersions(component, versionArgs.Versions);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

    
    }
    #endregion
}
