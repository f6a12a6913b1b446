/*
 * Boolean assignable switch function, default true, with the legends "FwAc" and "FollowActive". It
 * is stored as a plugin-slot item with no grouping. Each hardware update only notifies the
 * switch-following setup that its configuration changed.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class WindowQueuePluginEventArgs : BoolGenericFunction
    {
        private readonly SwitchFollowingSetup switchFollowingSetup;

        public WindowQueuePluginEventArgs(string name, AssignerRegularity regularity, int regular, int subRegular,
            SwitchFollowingSetup setup) :
            base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, subRegular, legends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PluginSlot),
                new NoGenericGrouping(this));

            switchFollowingSetup = setup;
        }

        /// <summary>
        /// Unlike the "Flw" function, this one starts in the true state.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;

        private static readonly string[] legends =
        {
            "FwAc", "FollowActive"
        };

        #region Overrides of BoolGenericFunction

        /// <summary>
        /// The value is not passed; the setup is only told that something changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            switchFollowingSetup.FollowSetupChanged();
        }

        #endregion
    }
}
