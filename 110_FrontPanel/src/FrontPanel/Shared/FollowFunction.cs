/*
 * A boolean function that starts out false and notifies the shared SwitchFollowingSetup whenever
 * its hardware update runs. Its switch assigner function carries the Flw/Follow legends, its value
 * is stored as a character item in the showfile, and it takes no part in grouping. Apart from the
 * default value and the legends, it is built the same way as FollowActiveFunction.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
    /// <summary>
    ///  generic function that allows the user to disable follow, disregarding the 
    ///  incoming value from followingblocks
    /// </summary>
    internal class FollowFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;
        
        private static readonly string[] Legends = new[]
                                                       {
                                                           "Flw",
                                                           "Follow"
                                                       };

        private readonly SwitchFollowingSetup followSetup;
       
        public FollowFunction(string name, AssignerRegularity regularity, int group, int index, SwitchFollowingSetup followSetup)
            : base(DefaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, group, index, Legends, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Character),
                         new NoGenericGrouping(this));
            this.followSetup = followSetup;
        }

        /// <summary>
        /// This only signals the change; the setup receives no value from here.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.followSetup.FollowSetupChanged();
        }
    }
}
