/*
 * Input action that fires when incoming data equals the stored timecode.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.TalbeVik.InputActionLib
{
    public class TimecodeInputAction : InputAction
    {
        public TimecodeInputAction(int uid
                                   , Timecode timecode
                                   , FireHandler fireHandler
                                   , bool enabled
                                   , bool oneShot)
            : base(uid, timecode, fireHandler, enabled, oneShot)
        {
        }

        public override InputActionEventArgs Settings =>
            new TimecodeInputActionEventArgs(Data as Timecode, Armed, OneShot, HasFired);

        /// <summary>
        /// Matching uses the Equals of the incoming data, so the incoming type decides how it is
        /// compared with the stored timecode.
        /// </summary>
        public override bool ShouldFire(IInputActionData inputData) => inputData.Equals(Data);
    }
}
