/*
 * MIDI queue bound to a port: the base class receives the port's domain index as an int together
 * with the trace source, and PrintDeployment returns the port given at construction.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;

namespace RouterCard
{
    internal sealed class VectorLoaderRegistryTree : MidiIO.QueueTokenRegistryTree
    {
        private readonly PaneContextRegistryTree port;

        public VectorLoaderRegistryTree(PaneContextRegistryTree port, SeverityTraceSource trace)
            : base((int)((Domain)port.DeleteProcessAndTestStream).Index, trace)
        {
            this.port = port;
        }

        public PaneContextRegistryTree PrintDeployment
        {
            get
            {
                return this.port;
            }
        }
    }
}
