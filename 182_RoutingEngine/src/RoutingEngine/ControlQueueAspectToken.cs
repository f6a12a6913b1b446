/*
 * A host's stream holder that files the given streams at construction and marks each one active.
 * Its hooks hand the work to methods on the stream itself.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    public class ControlQueueAspectToken : AssistantListAspectToken
    {
        public ControlQueueAspectToken(Host host, params Stream[] streams)
            : base(host)
        {
            // Active is set even when ExtractToolbar rejected the stream for a foreign NodeID.
            foreach (var stream in streams)
            {
                ExtractToolbar(stream);
                stream.Active = true;
            }
        }

        /// <summary>
        /// A foreign stream gives previousHandler. Otherwise a false BatchBuildAssembly result
        /// gives namesDisposed and a true one gives syncObjectSet.
        /// </summary>
        internal sealed override PackageSetAspectToken ShowDevice(Stream stream)
        {
            if (stream.NodeID != ReplaceToolbar)
                return PackageSetAspectToken.previousHandler;

            if (!stream.BatchBuildAssembly())
                return PackageSetAspectToken.namesDisposed;
            return PackageSetAspectToken.syncObjectSet;
        }

        /// <summary>
        /// Same mapping as ShowDevice, driven by CopyTeltanex.
        /// </summary>
        internal sealed override PackageSetAspectToken SaveStub(Stream stream)
        {
            if (stream.NodeID != ReplaceToolbar)
                return PackageSetAspectToken.previousHandler;

            if (!stream.CopyTeltanex())
                return PackageSetAspectToken.namesDisposed;
            return PackageSetAspectToken.syncObjectSet;
        }
    }
}
