/*
 * Holds objects that are passed around together. The BitmapDesigner and trace source are fixed at
 * construction. The ConMon Client and the per-network interface indices are set later through
 * setters and keep their default values until then.
 */
using SolteRen;
using SolteRen.Routing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.ConMon;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    internal sealed class QueueScope
    {
        private readonly BitmapDesigner devices;
        private Client conMonClient;
        private readonly TraceSource traceSource;
        private PerNetworkResources<int> osInterfaceIndices;
        /// <summary>
        /// Always returns the instance given to the constructor, because the field is readonly.
        /// </summary>
        public BitmapDesigner Devices
        {
            get { return devices; }
        }
        public Client ConMonClient
        {
            get { return conMonClient; }
            set { conMonClient = value; }
        }
        public TraceSource TraceSource
        {
            get { return traceSource; }
        }
        public PerNetworkResources<int> OsInterfaceIndices
        {
            get { return osInterfaceIndices; }
            set { osInterfaceIndices = value; }
        }
        public QueueScope(BitmapDesigner devices, TraceSource traceSource)
        {
            this.devices = devices;
            this.traceSource = traceSource;
        }
    }
}
