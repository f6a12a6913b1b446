/*
 * Holds one on/off follow setting, off by default, for one pressed/following switch pair.
 * SwitchFollowingSetup reads its CurrentBoolValue when deciding whether a press is passed on, and
 * each hardware update is reported back to that same setup.
 */
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
// ReSharper disable CheckNamespace

namespace FrontPanel.Shared
{
    /// <summary>
    /// A true/false (logic) type which changes cued by the backend but doesn't use SNMP
    /// </summary>
    internal class SwitchFollowCombinationFunction : BoolGenericFunction
    {
        static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        static readonly string[] legends = { "Flw", "Follow" };
        readonly SwitchFollowingSetup followingSetup;

        public SwitchFollowCombinationFunction(string functionName, AssignerRegularity assignerPath, int switchId, int buttonId, SwitchFollowingSetup switchFollowingSetup)
            : base(defaultValue, false)
        {
            // The three parts given to SetFunctions expose the value under functionName with the
            // Flw/Follow legends, store it as a Misc showfile item and put it in no group.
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
