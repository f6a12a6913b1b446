/*
 * Boolean assignable switch function, default false, with the legends "Flw" and "Follow". It is
 * stored in the showfile as a plugin-slot item and has no grouping. Each hardware update only
 * tells the switch-following setup that its configuration changed.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class BitmapProviderPluginEventArgs : BoolGenericFunction
    {
        private readonly SwitchFollowingSetup switchFollowingSetup;

        public BitmapProviderPluginEventArgs(string name, AssignerRegularity regularity, int regular, int subRegular,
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
        /// Shared static default, so a new instance starts in the false state.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        private static readonly string[] legends =
            {
                "Flw", "Follow"
            }
            ;

        #region Overrides of BoolGenericFunction

        /// <summary>
        /// No value is passed here; the setup is only notified that a change happened.
        /// </summary>
        protected override void UpdateHardware()
        {
            switchFollowingSetup.FollowSetupChanged();
        }

        #endregion
    }
}
