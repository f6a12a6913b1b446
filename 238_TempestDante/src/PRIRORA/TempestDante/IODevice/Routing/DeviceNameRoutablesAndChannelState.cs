/*
 * Event argument types that add data to the Dante device held by the base class. One carries the
 * device's audio source and dest arrays, the other its streaming node, and both hold these in
 * read-only fields set at construction.
 */
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    public class DeviceAudioSourcesAndDestsEventArgs : DanteDeviceEventArgs
    {
        private readonly IDanteAudioSource[] sources;
        
        private readonly IDanteAudioDest[] dests;

        public DeviceAudioSourcesAndDestsEventArgs(DanteDeviceDriver danteDevice, IDanteAudioSource[] sources, IDanteAudioDest[] dests)
            : base(danteDevice)
        {
            this.sources = sources;
            this.dests = dests;
        }

        public IDanteAudioSource[] Sources
        {
            // Each read returns a new copy, so callers cannot alter the stored array. The
            // constructor keeps the passed array without copying, so it stays shared with its
            // creator, and a null array makes this getter throw ArgumentNullException.
            get { return sources.ToArray(); }
        }

        public IDanteAudioDest[] Dests
        {
            get { return dests.ToArray(); }
        }
    }

    public class DeviceStreamingNodeEventArgs : DanteDeviceEventArgs
    {
        private readonly StreamingNode streamingNode;

        public DeviceStreamingNodeEventArgs(DanteDeviceDriver danteDevice, StreamingNode streamingNode)
            : base(danteDevice)
        {
            this.streamingNode = streamingNode;
        }

        public StreamingNode StreamingNode
        {
            get { return streamingNode; }
        }
    }
}
