/*
 * Provides one on/off panel switch with follow legends that starts off, is saved in the showfile
 * as a container selection item and is not grouped. When its value has to reach hardware, it
 * drives nothing itself and asks the shared switch-following setup to re-evaluate instead.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.SwitchFollowing;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class BookmarkListSymbolSite : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        private static readonly string[] Legends = new[] { "Flw", "Follow" };
        /// <summary>
        /// Shared with other follow switches, so a change here is resolved by the setup as a whole.
        /// </summary>
        private readonly SwitchFollowingSetup switchFollowingSetup;

        public BookmarkListSymbolSite(string name, AssignerRegularity regularity, int regular, int subRegular, SwitchFollowingSetup setup)
            : base(DefaultValue, false)
        {
            SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, subRegular, Legends, this),
                    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ContainerSelectionItem),
                    new NoGenericGrouping(this));

            switchFollowingSetup = setup;
        }

        /// <summary>
        /// Raises only a change notice; the setup reads the switch state itself.
        /// </summary>
        protected override void UpdateHardware()
        {
            switchFollowingSetup.FollowSetupChanged();
        }
    }
}
