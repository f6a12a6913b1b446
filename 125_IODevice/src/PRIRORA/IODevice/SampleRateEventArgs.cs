/*
 * Immutable event data carrying one SampleRate, raised both before and after a rate change.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice
{
    public class SampleRateEventArgs : EventArgs
    {
        private readonly SampleRate sampleRate;

        public SampleRateEventArgs(SampleRate sampleRate)
        {
            this.sampleRate = sampleRate;
        }

        public SampleRate SampleRate => sampleRate;
    }
}
