/*
 * Wraps an on/off switch that starts on as an assignable generic function. The switch is saved
 * with the showfile and not grouped, and every change to its value is passed to the shared
 * switch-following setup, which recomputes from it.
 */
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    class DialogEditorMemoryResolver : BoolGenericFunction
    {
        private readonly SwitchFollowingSetup setup;

        /// <summary>
        /// This one starts true, while the Follow switch in IconScopeMemoryResolver starts false.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;
        private static readonly string[] legends = { "FwAc", "FollowActive" };


        public DialogEditorMemoryResolver(string keywords, AssignerRegularity Path, int Id, int Tile, SwitchFollowingSetup setup)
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
