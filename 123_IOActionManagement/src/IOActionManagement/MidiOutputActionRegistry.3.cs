/*
 * A single, lazily created registry for MidiOutputAction entries, reachable only through Instance.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class MidiOutputActionRegistry : OutputActionRegistry<MidiOutputAction>
    {
        private MidiOutputActionRegistry()
        {
        }

        private static readonly System.Lazy<MidiOutputActionRegistry> instance = new System.Lazy<MidiOutputActionRegistry>(() => new MidiOutputActionRegistry());

        public static MidiOutputActionRegistry Instance => instance.Value;
    }
}
