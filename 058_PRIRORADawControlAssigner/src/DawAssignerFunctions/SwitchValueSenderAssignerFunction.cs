/*
 * An output-only function, shown as a switch input notifier, that a switch input notifier manager
 * drives by calling SendToDisplays with other switches' events. It keeps no state of its own and
 * adds nothing to the base apart from rejecting input.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class SwitchValueSenderAssignerFunction : PRIRORA.AssignerLib.AssignerFunction
    {
        public SwitchValueSenderAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId)
            : base(functionId, 
                   PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitchInputNotifier,
                   null, 
                   PRIRORA.NetworkTypes.InputValidity.InputInvalid, 
                   PRIRORA.NetworkTypes.OutputValidity.OutputValid,
                   PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown, 
                   PRIRORA.NetworkTypes.LedColourType.NotSet,
                   true) { }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Built with InputValidity.InputInvalid, so any input reaching here is an error.
            throw new System.NotImplementedException("This function does not accept input");
        }
    }
}
