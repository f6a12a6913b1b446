/*
 * Input action that matches incoming event data against the EventInfo it was built with, firing
 * only when the comparison is exactly equal.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.TalbeVik.InputActionLib
{
    public class EventInputAction : InputAction
    {
        public EventInputAction(int uid
                                , EventInfo data
                                , FireHandler fireHandler
                                , bool armed
                                , bool oneShot) : base(uid, data, fireHandler, armed, oneShot)
        {
        }

        /// <summary>
        /// Each read builds a new snapshot of the current armed, one-shot and fired state.
        /// </summary>
        public override InputActionEventArgs Settings =>
            new EventInputActionEventArgs(Data as EventInfo, Armed, OneShot, HasFired);

        public override bool ShouldFire(IInputActionData inputData)
        {
            // Other input kinds, and null, never match.
            if (!(inputData is EventInfo))
                return false;
            return inputData.CompareTo(Data) == 0;
        }
    }
}
