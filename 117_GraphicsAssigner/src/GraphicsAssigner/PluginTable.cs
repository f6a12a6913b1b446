using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    // Resolves the network function for a pair of regular indices
    public delegate NetworkFunctionId NetworkFunctionIdResolver(int regularIn, int regularOut);

    /// <summary>
    /// Reports the new page start index and the page size.
    /// </summary>
    public delegate void PageChangedHandler(int index, int pageSize);

    public delegate void RefreshHandler();
}
