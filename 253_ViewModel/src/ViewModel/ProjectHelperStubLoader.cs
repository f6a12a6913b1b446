/*
 * Assigner control that feeds version lists it receives into a shared version cache, always filing
 * them under the one component given at construction.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal class ProjectHelperStubLoader : AssignerControl
    {
        private readonly VersionedComponent _component;
        private readonly ConsoleVersionDataCache _cache;

        /// <summary>
        /// Registers on the given host by port and index, passing zero and the caller's index to
        /// the base, so several loaders can target the same host.
        /// </summary>
        public ProjectHelperStubLoader(VersionedComponent component, string assignToHostname, ConsoleVersionDataCache cache, int index = 0)
            : base(assignToHostname, AssignerRegularity.AssignByPortAndIndex, 0, index)
        {
            _component = component;
            _cache = cache;
        }

        public override void Display(ValueEventArgs e)
        {
            // Only version-list arguments carry versions; any other argument type is ignored
            // without error.
            var versionEventArgs = e as VersionListValueEventArgs;

            if (versionEventArgs != null)
            {
                _cache.ProcessReceivedVersions(_component, versionEventArgs.Versions);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Not used.
        }
    }
}
