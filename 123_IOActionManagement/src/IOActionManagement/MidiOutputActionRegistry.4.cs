/*
 * Single shared registry of MIDI output actions; the Lazy field builds it on the first read of
 * Instance, and the private constructor blocks any other instance.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal class MidiOutputActionRegistry : OutputActionRegistry<MidiOutputAction>
    {
        private static readonly Lazy<MidiOutputActionRegistry> instance = new Lazy<MidiOutputActionRegistry>((Func<MidiOutputActionRegistry>)(() => new MidiOutputActionRegistry()));

        private MidiOutputActionRegistry()
        {
        }

        public static MidiOutputActionRegistry Instance => MidiOutputActionRegistry.instance.Value;
    }
}
