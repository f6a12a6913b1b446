/*
 * Defines an assigner function shown as input actions; its input handler passes each
 * InputActionCmdEventArgs to the CueManager singleton's ExecuteInputActionCmd and ignores any
 * other event type.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    public class InputActionsAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Display kind, validity, units and LED colour are fixed for this kind; only name,
        /// regularity, regular and index vary per instance.
        /// </summary>
        public InputActionsAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsInputActions, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
        }

        protected override void Input(ValueEventArgs valEventArgs)
        {
            if (valEventArgs is InputActionCmdEventArgs)
            {
                Singleton<AudioServer.CueAutomation.CueManager>.Instance.ExecuteInputActionCmd(
                    valEventArgs as InputActionCmdEventArgs);
            }
        }
    }
}
