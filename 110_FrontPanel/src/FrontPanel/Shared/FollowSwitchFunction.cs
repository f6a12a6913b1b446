/*
 * A boolean switch function that, unlike Follow Active, starts Off. It is saved in the processor
 * configuration with no grouping, and it calls FollowSetupChanged on the switch following setup
 * whenever the base requests a hardware update.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Handles the Follow switch function and notifies the switch following setup 
    /// whenever it changes.
    /// </summary>
    internal class FollowSwitchFunction : BoolGenericFunction
    {
        private readonly SwitchFollowingSetup _switchFollowingSetup;

        public FollowSwitchFunction(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingSetup switchFollowingSetup)
            : base(Off, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, FieldLegends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProcessorConfig), new NoGenericGrouping(this));

            // Assigned after SetFunctions, so the setup is not available while the assigner
            // function and storage are built.
            _switchFollowingSetup = switchFollowingSetup;
        }

        private static readonly BoolValueEventArgs Off = BoolValueEventArgs.False;

        private static readonly string[] FieldLegends = new[] { "Flw", "Follow" };

        protected override void UpdateHardware()
        {
            _switchFollowingSetup.FollowSetupChanged();
        }
    }
}
