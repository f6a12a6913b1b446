/*
 * A per-screen switch, off by default, that chooses time of day for a screen's status bar clock.
 * Its name gets the screen ID appended so each screen has a distinct function. Its regular is
 * fixed at 0, its value is kept in console storage, and changes trigger no hardware action here.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;



namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ScreenStatusBarTimeIsTimeOfDayFunction : BoolGenericFunction
    {
        #region Construction and Destruction

        public ScreenStatusBarTimeIsTimeOfDayFunction(
            ScreenID screenId) : base(BoolValueEventArgs.False)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    "StatusBarTimeIsTimeOfDay" + screenId,
                    AssignerRegularity.PerScreen,
                    0,
                    0,
                    new[] { "TIME" },
                    this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        #endregion

        #region Overrides of BoolAssignerFunction

        protected override void UpdateHardware()
        {
        }
        #endregion
    }
}
