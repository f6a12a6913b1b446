/*
 * Exposes a boolean Follow Active switch that defaults to true and is saved with the showfile
 * storage. Every change to its value is reported to the shared SwitchFollowingSetup through
 * FollowSetupChanged.
 */
using PRIRORA.CmdInterpLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Serialization.ValueTypes;


namespace FrontPanel.Shared
{
    internal class QueueCollectionConditionSet : BoolGenericFunction
    {
        /// <summary>
        /// Starts true, the opposite of the default for the Follow switch.
        /// </summary>
        static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;
        static readonly string[] Legends = { "FwAc", "FollowActive" };
        readonly SwitchFollowingSetup followSetup;

        public QueueCollectionConditionSet(string name, AssignerRegularity regularity, int index, int subIndex, SwitchFollowingSetup setup)
            : base(DefaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, Legends, this), 
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Value), 
                         new NoGenericGrouping(this));
            followSetup = setup;
        }

        protected override void UpdateHardware()
        {
            // The new value is not passed along; the setup is only told that a change happened.
            followSetup.FollowSetupChanged();
        }
    }
}
