/*
 * Defines an on/off switch function that starts false and is saved in the show file as a
 * miscellaneous item. Each hardware update sends the current value back to the switch displays.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class DisableNavigationGenericFunction : BoolGenericFunction
    {
        public DisableNavigationGenericFunction(string functionName, AssignerRegularity regularity, int regular,
            int index, string[] legends = null)
            : base(defaultValue, false)
        {
            // If the caller gives no legends, three default legends of increasing length are used.
            SetFunctions(
                new SwitchGenericAssignerFunction(functionName, regularity, regular, index,
                    legends ?? new[] {"Dis", "DisNav", "Disable Navigation"}, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }

        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        protected override void UpdateHardware()
        {
            // Sends the current value to the displays so the switch shows the stored state.
            GenericAssignerFunction.SendToDisplays(CurrentValue);
        }
    }
}
