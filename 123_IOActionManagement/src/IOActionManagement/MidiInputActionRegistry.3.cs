/*
 * A single, lazily created registry for MidiInputAction entries, reachable only through Instance.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class MidiInputActionRegistry : InputActionRegistry<MidiInputAction>
    {
        private MidiInputActionRegistry()
        {
        }

        private static readonly System.Lazy<MidiInputActionRegistry> instance = new System.Lazy<MidiInputActionRegistry>(() => new MidiInputActionRegistry());

        public static MidiInputActionRegistry Instance => instance.Value;
    }
}
