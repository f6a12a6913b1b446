/*
 * Single registry of MIDI input actions for the whole process; the constructor has no modifier and
 * is therefore private, and Lazy builds the instance thread-safely on the first read of Instance.
 */
using System;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class MidiInputActionRegistry : InputActionRegistry<MidiInputAction>
    {
        MidiInputActionRegistry()
        {        
        }

        private static readonly Lazy<MidiInputActionRegistry> instance = new Lazy<MidiInputActionRegistry>(() => new MidiInputActionRegistry());

        public static MidiInputActionRegistry Instance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
