/*
 * Base for the path stream handlers: it requires a non-null Path at construction and exposes it
 * read-only to subclasses.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal abstract class PathStreamHandler
    {
        private readonly Path path;

        protected PathStreamHandler(Path path)
        {
            PriroraAssert.Assert(path != null, "path is null");
            this.path = path;
        }

        protected Path Path
        {
            get { return path; }
        }
    }
}
