/*
 * Acts as the console-level master switch for all switch following, and is on by default. While
 * its value is false, SwitchFollowingSetup.FollowActive returns false for every pair whatever the
 * pair settings hold, and each hardware update notifies that setup.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
// ReSharper disable CheckNamespace

namespace FrontPanel.Shared
{
    internal class SwitchFollowingActiveFunction : BoolGenericFunction
    {
        static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;
        static readonly string[] legends = { "FwAc", "FollowActive" };
        readonly SwitchFollowingSetup followingSetup;

        public SwitchFollowingActiveFunction(string functionName, AssignerRegularity assignerPath, int switchId, int buttonId, SwitchFollowingSetup switchFollowingSetup)
            : base(defaultValue, false)
        {
            // The three parts given to SetFunctions expose the value under functionName with the
            // FwAc/FollowActive legends, store it as a Misc showfile item and put it in no group.
            SetFunctions(
                new SwitchGenericAssignerFunction(functionName, assignerPath, switchId, buttonId, legends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this)
                );
            followingSetup = switchFollowingSetup;
        }

        protected override void UpdateHardware()
        {
            followingSetup.FollowSetupChanged();
        }
    }
}
