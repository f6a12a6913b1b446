/*
 * Base class for path streamers that holds the asserted non-null Path for subclasses.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine;

internal abstract class PathStreamer
{
    private readonly Path path;

    protected PathStreamer(Path path)
    {
        PriroraAssert.Assert(path != null, "path is null");

        this.path = path;
    }

    protected Path Path => path;
}
