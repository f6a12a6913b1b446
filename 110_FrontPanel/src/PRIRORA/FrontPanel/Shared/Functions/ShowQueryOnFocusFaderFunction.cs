/*
 * A switch for focus-fader query mode, off by default and stored in the showfile as a misc item.
 * Any value change cancels the current query through the query manager. SetHasFocusFader disables
 * the switch while there is no focus fader.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;



namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class ShowQueryOnFocusFaderFunction : BoolGenericFunction
    {
        #region Construction and Destruction

        public ShowQueryOnFocusFaderFunction(string name, AssignerRegularity regularity, int regular, int index) :
            base(BoolValueEventArgs.False)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, new[] { "FFQM", "FocFadQry", "Focus To Query", "Focus Fader Query Mode" }, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }

        #endregion
        
        #region Overrides of BoolGenericFunction

        protected override void UpdateHardware()
        {
            // Fires on either new value, so switching on or off both end any active query.
            Singleton<QueryManager>.Instance.Unquery();
        }
        
        #endregion

        #region Public API

        public void SetHasFocusFader(bool hasFocusFader)
        {
            if (!hasFocusFader)
            {
                // Only the display is forced off; the function's own value is left as it was.
                GenericAssignerFunction.SendToDisplays(BoolValueEventArgs.False);
            }
            GenericAssignerFunction.SetEnable(hasFocusFader
                ? FunctionEnableState.Enabled
                : FunctionEnableState.Disabled);
        }

        #endregion
    }
}
