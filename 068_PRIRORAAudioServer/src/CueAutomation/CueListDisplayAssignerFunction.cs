/*
 * A cue-list assigner function that displays as cue status, ignores input and output validity, has
 * no units or LED colour, and uses the reserved display purpose. Name, regularity, regular and
 * index are passed straight through.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.CueAutomation
{
    class CueListDisplayAssignerFunction : AssignerFunction
    {
        public CueListDisplayAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, NetworkTypes.DisplayAs.CueStatus, null, InputValidity.Ignored, OutputValidity.Ignored, DisplayUnits.None, LedColourType.None, DisplayPurpose.Reserved, true)
        {
        }
    }
}
