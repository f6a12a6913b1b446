/*
 * Defines an assigner function shown as output actions; its input handler routes two event kinds
 * to the CueManager singleton: output action commands to ExecuteOutputActionCmd and fire-point
 * updates to SetCueOutputActionFirePoint. Any other event type is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    public class OutputActionsAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// The base arguments match the input-actions function except for the
        /// DisplayAsOutputActions display kind.
        /// </summary>
        public OutputActionsAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsOutputActions, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
        }

        protected override void Input(ValueEventArgs valEventArgs)
        {
            if (valEventArgs is OutputActionCmdEventArgs)
            {
                Singleton<AudioServer.CueAutomation.CueManager>.Instance.ExecuteOutputActionCmd(
                    valEventArgs as OutputActionCmdEventArgs);
            }
            else if (valEventArgs is SetOutputActionFirePointValueEventArgs)
            {
                // A fire-point event carries the cue's unique id, the output action index and the
                // new fire point, which are forwarded unchanged.
                Singleton<AudioServer.CueAutomation.CueManager>.Instance.SetCueOutputActionFirePoint(
                    (valEventArgs as SetOutputActionFirePointValueEventArgs).UniqueId,
                    (valEventArgs as SetOutputActionFirePointValueEventArgs).OutputActionIndex,
                    (valEventArgs as SetOutputActionFirePointValueEventArgs).FirePoint);
            }
        }
    }
}
