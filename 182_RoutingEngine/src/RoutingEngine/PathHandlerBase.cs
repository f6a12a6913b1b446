/*
 * Gives path handlers one non-null Path, asserted at construction and readable only by subclasses.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;

    internal abstract class PathHandlerBase
    {
        readonly Path path;

        protected PathHandlerBase(Path path)
        {
            PriroraAssert.Assert(path != null, "path is null");

            this.path = path;
        }

        protected Path Path
        {
            get { return this.path; }
        }
    }
}
