/*
 * A boolean switch function that starts On, is saved with the processor configuration and has no
 * grouping. On each hardware update it tells the switch following setup to recompute through
 * FollowSetupChanged.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Handles the Follow Active switch function and notifies the switch following setup 
    /// whenever it changes.
    /// </summary>
    internal class FollowActiveSwitchFunction : BoolGenericFunction
    {
        private readonly SwitchFollowingSetup _switchFollowingSetup;

        public FollowActiveSwitchFunction(string name, AssignerRegularity regularity, int regular, int index, SwitchFollowingSetup switchFollowingSetup)
            : base(On, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, FieldLegends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProcessorConfig), new NoGenericGrouping(this));

            // The setup reference is assigned after SetFunctions, so it is still null while the
            // assigner and storage objects are being built.
            _switchFollowingSetup = switchFollowingSetup;
        }

        private static readonly BoolValueEventArgs On = BoolValueEventArgs.True;

        private static readonly string[] FieldLegends = new[] { "FwAc", "FollowActive" };

        protected override void UpdateHardware()
        {
            _switchFollowingSetup.FollowSetupChanged();
        }
    }
}
