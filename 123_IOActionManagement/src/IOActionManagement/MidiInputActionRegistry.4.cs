/*
 * Single shared registry of MIDI input actions; the Lazy field builds it on the first read of
 * Instance, and the private constructor blocks any other instance.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class MidiInputActionRegistry : InputActionRegistry<MidiInputAction>
    {
        private static readonly Lazy<MidiInputActionRegistry> instance = new Lazy<MidiInputActionRegistry>((Func<MidiInputActionRegistry>)(() => new MidiInputActionRegistry()));

        private MidiInputActionRegistry()
        {
        }

        public static MidiInputActionRegistry Instance => MidiInputActionRegistry.instance.Value;
    }
}
