/*
 * A boolean function that starts out true and whose only hardware effect is to tell the shared
 * SwitchFollowingSetup that the follow setup changed. It is wired as a switch assigner function
 * with the FwAc/FollowActive legends, its value is stored as a character item in the showfile, and
 * it takes no part in grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    /// <summary>
    /// generic function that allow the user to enable follow, this based on BoolGenericFunction
    /// </summary>
    internal class FollowActiveFunction : BoolGenericFunction
    {
        /// <summary>
        /// The function starts in the true state.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;

        private static readonly string[] Legends = new[]
                                                        {
                                                            "FwAc",
                                                            "FollowActive"
                                                        };
        private readonly SwitchFollowingSetup followSetup;
       
        public FollowActiveFunction(string name, AssignerRegularity regularity, int group, int index, SwitchFollowingSetup followSetup)
            : base(DefaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, group, index, Legends, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Character),
                         new NoGenericGrouping(this));
            this.followSetup = followSetup;

        }

        /// <summary>
        /// No value is sent with the notification; the setup is only told that something changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.followSetup.FollowSetupChanged();
        }
    }
}
