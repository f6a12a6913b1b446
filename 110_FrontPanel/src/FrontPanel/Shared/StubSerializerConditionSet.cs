/*
 * Exposes a boolean Follow switch that starts off and is saved with the showfile storage. Every
 * change to it notifies the shared SwitchFollowingSetup.
 */
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
    internal class StubSerializerConditionSet : BoolGenericFunction
    {
        /// <summary>
        /// Starts false, the opposite of the default for the Follow Active switch.
        /// </summary>
        static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        static readonly string[] Legends = { "Flw", "Follow" };
        readonly SwitchFollowingSetup followSetup;

        public StubSerializerConditionSet(string name, AssignerRegularity regularity, int index, int subIndex, SwitchFollowingSetup setup)
            : base(DefaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, Legends, this), 
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Value), 
                         new NoGenericGrouping(this));
            followSetup = setup;
        }

        protected override void UpdateHardware()
        {
            // The notification carries no value, only the fact that a change happened.
            followSetup.FollowSetupChanged();
        }
    }
}
