/*
 * Provides an on/off panel switch with follow-active legends that starts on, is saved in the
 * showfile and is not grouped. Hardware updates are passed to the shared switch-following setup,
 * so changing it is handled the same way as the other follow switches.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.SwitchFollowing;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class ImageLayoutSymbolSite : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;
        private static readonly string[] Legends = new[] { "FwAc", "FollowActive" };
        private readonly SwitchFollowingSetup switchFollowingSetup;

        /// <summary>
        /// The setup is stored after SetFunctions, so an UpdateHardware call made during that call
        /// would reach a null field.
        /// </summary>
        public ImageLayoutSymbolSite(string name, AssignerRegularity regularity, int regular, int subRegular, SwitchFollowingSetup setup)
            : base(DefaultValue, false)
        {
            SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, subRegular, Legends, this),
                    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ContainerSelectionItem),
                    new NoGenericGrouping(this));

            switchFollowingSetup = setup;
        }

        /// <summary>
        /// Only notifies the setup, which pulls the current state when it re-evaluates.
        /// </summary>
        protected override void UpdateHardware()
        {
            switchFollowingSetup.FollowSetupChanged();
        }
    }
}
