using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    // the baseclass of scripts which implement part of the global dynamic streamer functions
    // (internal scripts)
    internal abstract class XmlFileAttributeActivityQueue
    {
        readonly Path path;

        protected XmlFileAttributeActivityQueue (Path path)
        {
            // Every derived script can rely on Path not being null.
            PriroraAssert.Assert (path != (Path)null, "path is null");
            this.path = path;
        }

        protected Path Path { get { return path; } }
    }
}
