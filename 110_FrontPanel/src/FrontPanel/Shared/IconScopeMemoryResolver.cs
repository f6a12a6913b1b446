/*
 * Provides a Follow switch that starts off, as an assignable generic function that is saved with
 * the showfile and not grouped. Any change to its value tells the shared switch-following setup to
 * recompute.
 */
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    class IconScopeMemoryResolver : BoolGenericFunction
    {
        private readonly SwitchFollowingSetup setup;

        /// <summary>
        /// Starts false, so following stays off until a user or a loaded showfile turns it on.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private static readonly string[] legends = { "Flw", "Follow" };


        public IconScopeMemoryResolver(string keywords, AssignerRegularity Path, int Id, int Tile, SwitchFollowingSetup setup)
            : base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(keywords, Path, Id, Tile, legends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Switch),
                new NoGenericGrouping(this)
            );
            this.setup = setup;
        }


        protected override void UpdateHardware()
        {
            setup.FollowSetupChanged(); // Could be updating FollowActive
        }
    }
}
