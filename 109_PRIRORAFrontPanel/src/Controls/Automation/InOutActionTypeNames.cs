/*
 * Extension methods that turn input action types, output action types and cue output fire points
 * into short display labels. Any value without its own case falls back to ToString, which gives
 * the member name, or the number if the value has no name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.CueAutomation;
using InputActionType = PRIRORA.IOActionManagement.InputActionManager.InputActionType;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    public static class InOutActionTypeNames
    {
        public static string FullDisplayName(this InputActionType type)
        {
            switch (type)
            {
                case InputActionType.Unknown:
                    return "UNKNOWN";
                case InputActionType.None:
                    return "NONE";
                // Input and output general-purpose and MIDI types share the same labels, so both
                // directions read alike.
                case InputActionType.GpiInputAction:
                    return "GP I/O";
                case InputActionType.MidiInputAction:
                    return "MIDI";
                default:
                    return type.ToString();
            }
        }
        public static string FullDisplayName(this OutputActionType type)
        {
            switch (type)
            {
                case OutputActionType.Unknown:
                    return "UNKNOWN";
                case OutputActionType.None:
                    return "NONE";
                case OutputActionType.Gpo:
                    return "GP I/O";
                case OutputActionType.Midi:
                    return "MIDI";
                default:
                    return type.ToString();
            }
        }
        /// <summary>
        /// Labels a fire point by its place in the cue, so BeforeSceneRecall shows as "Start" and
        /// SceneEnd as "End".
        /// </summary>
        public static string FullDisplayName(this CueOutputActionFirePoint firepoint)
        {
            switch (firepoint)
            {
                case CueOutputActionFirePoint.BeforeSceneRecall:
                    return "Start";
                case CueOutputActionFirePoint.SceneEnd:
                    return "End";
                default:
                    return firepoint.ToString();
            }
        }
    }
}
