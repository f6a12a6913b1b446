/*
 * Forwards version lists from an assigner control into a shared VersionInformationViewModel under
 * one fixed component. The component and the view model are captured at construction and used on
 * each Display call.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Versioning;

namespace ViewModel
{
    internal class VersionInformationAssigner : AssignerControl
    {
        private readonly VersionInformationViewModel versionInformation;
        private readonly VersionedComponent component;

        public VersionInformationAssigner(VersionedComponent component, string name, VersionInformationViewModel versionInformation, int controlIndex = 0)
            : base(name, AssignerRegularity.PrimaryStatus, 0, controlIndex)
        {
            this.component = component;
            this.versionInformation = versionInformation;
        }

        public override void Display(ValueEventArgs e)
        {
            // Arguments of any other type are ignored, so only version-list updates reach the view
            // model.
            var versionListValueEventArgs = e as VersionListValueEventArgs;
            if (versionListValueEventArgs != null)
            {
                this.versionInformation.UpdateComponentVersions(this.component, versionListValueEventArgs.Versions);
            }
        }

        /// <summary>
        /// Nothing needs preparing; this assigner only reacts to displayed values.
        /// </summary>
        public override void Prepare(PrepareEventArgs e) { }
    }
}
