/*
 * Wraps one Timecode as input data and exposes it both as a Timecode and as the generic
 * IInputActionData that InputDataEventArgs requires.
 */
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.TalbeVik.InputActionLib
{
    public sealed class TimecodeInputEventArgs : InputDataEventArgs
    {
        public TimecodeInputEventArgs(Timecode timecode)
        {
            _timecode = timecode;
        }

        public Timecode Timecode => _timecode;

        public override IInputActionData Data => _timecode;

        private readonly Timecode _timecode;
    }
}
