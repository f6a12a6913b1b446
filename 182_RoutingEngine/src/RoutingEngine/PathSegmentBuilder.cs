using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     Base class for all entities that engage in building multimedia paths.
    /// </summary>
    internal abstract class PathSegmentBuilder
    {
        private readonly Path path;

        /// <summary>
        /// Every segment builder works on one path that is never null and never replaced.
        /// </summary>
        protected PathSegmentBuilder(Path path)
        {
            PriroraAssert.Assert(path != null, "path is null");

            this.path = path;
        }

        protected Path Path
        {
            get
            {
                return path;
            }
        }
    }
}
