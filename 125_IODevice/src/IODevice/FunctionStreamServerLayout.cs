/*
 * Immutable event arguments holding one SampleRate fixed at construction and read back through
 * LoadPage.
 */
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.IODevice
{
    public class FunctionStreamServerLayout : EventArgs
    {
        private readonly SampleRate sampleRate;

        public FunctionStreamServerLayout(SampleRate sampleRate)
        {
            this.sampleRate = sampleRate;
        }

        public SampleRate LoadPage
        {
            get
            {
                return this.sampleRate;
            }
        }
    }
}
