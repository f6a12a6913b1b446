/*
 * Defines an on/off front-panel switch function labelled "Flw" / "Follow" that starts off and is
 * kept as a user preference. On each UpdateHardware call it tells the SwitchFollowingSetup given
 * to the constructor that the follow setup changed, without passing its own value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    internal class StubServiceOutlineAttribute : BoolGenericFunction
    {
        #region Fields

        /// <summary>
        /// This default is False, unlike the True defaults of the other switches here, so follow
        /// starts off.
        /// </summary>
        private static readonly BoolValueEventArgs s_defaultOn = BoolValueEventArgs.False;

        private static readonly string[] s_categoryStringSet = new[] { "Flw", "Follow" };

        SwitchFollowingSetup mSetup;
        #endregion //Fields

        #region Constructor

        public StubServiceOutlineAttribute(string abbreviation, AssignerRegularity regularity, int regular, int pathOrder, SwitchFollowingSetup switchSetup)
            : base(s_defaultOn, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(abbreviation, regularity, regular, pathOrder, s_categoryStringSet, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.UserPreference),
                new NoGenericGrouping(this));
            // mSetup is set after SetFunctions and is read only by UpdateHardware, which throws if
            // it is null.
            mSetup = switchSetup;
        }

        #endregion//Constructor
        protected override void UpdateHardware()
        {

            mSetup.FollowSetupChanged();
        }

    }
}
