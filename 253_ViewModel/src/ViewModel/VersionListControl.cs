/*
 * Forwards version lists arriving through the assigner Display callback into a shared version
 * cache, tagged with the one component fixed at construction.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal class VersionListControl : AssignerControl
    {
        private readonly ConsoleVersionDataCache versionDataCache;
        private readonly VersionedComponent versionedComponent;

        public VersionListControl(VersionedComponent component, string controlName, ConsoleVersionDataCache versionCache, int instance = 0) : base(controlName, AssignerRegularity.InterestedirectionOnCODMProperty, 0, instance)
        {
            versionedComponent = component;
            versionDataCache = versionCache;
        }

        public override void Display(ValueEventArgs e)
        {
            // Any event args that are not version list args are ignored without error.
            var vea = e as VersionListValueEventArgs;
            if (vea != null)
            {
                // The cache processes the received versions for this control's component.
                versionDataCache.ProcessReceivedVersions(versionedComponent, vea.Versions);
            }
        }

        /// <summary>
        /// No preparation is performed; this control only reacts to displayed values.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
        }
    }
}
