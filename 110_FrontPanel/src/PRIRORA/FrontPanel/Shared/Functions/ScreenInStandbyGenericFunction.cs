/*
 * A controller-wide screen standby switch, off by default. It has no storage, so it starts off
 * each time it is created and is not saved with a show. Any change of value is passed on by
 * calling InStandbyChanged on the screen state manager given to the constructor, with no value
 * attached.
 */
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;



namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ScreenInStandbyGenericFunction : BoolGenericFunction
    {
        #region Construction and Destruction

        public ScreenInStandbyGenericFunction(
            string name,
            ScreenStateManager stateManager) : base(DefaultValue)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name,
                    AssignerRegularity.Controller,
                    0,
                    0,
                    Names,
                    this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            m_stateManager = stateManager;
        }

        #endregion

        #region Implementation of BoolAssignerFunction

        protected override void UpdateHardware()
        {
            m_stateManager.InStandbyChanged();
        }

        #endregion

        #region Fields

        private readonly ScreenStateManager m_stateManager;
        private static readonly string[] Names = { "Stby", "Scr Stby", "Screen Standby" };
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        #endregion
    }
}
