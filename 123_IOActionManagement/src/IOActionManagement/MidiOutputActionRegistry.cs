/*
 * Single registry of MIDI output actions for the whole process, built lazily and thread-safely on
 * the first read of Instance; the private constructor prevents other instances.
 */
using System;

namespace IOActionManagement
{
    internal class MidiOutputActionRegistry : OutputActionRegistry<PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction>
    {
        private MidiOutputActionRegistry()
        {
        }

        private static readonly Lazy<MidiOutputActionRegistry> instance = new Lazy<MidiOutputActionRegistry>(() => new MidiOutputActionRegistry());

        public static MidiOutputActionRegistry Instance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
