/*
 * Holds the ownership controls for one general-purpose output: owner name, local-ownership state
 * and its switch, each created and registered as a child in the constructor.
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    #region

    using PRIRORA.DanteStageBoxGUI.ViewModels.Annotations;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using PRIRORA.UIFramework.Assigner;

    #endregion

    public sealed class GpoOwnershipViewModel : ContainerViewModel, IOwnership
    {
        public GpoOwnershipViewModel()
        {
            this.AddChildren(
                this.OwnerName = new LabelDisplayViewModel(),
                this.LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
                this.LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
        }

        [AssignableGpiOutputControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [AssignableGpiOutputControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        /// <summary>
        /// Like the stage-box ownership switch, this control is also published under a second name.
        /// </summary>
        [AssignableGpiOutputControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
    }
}
