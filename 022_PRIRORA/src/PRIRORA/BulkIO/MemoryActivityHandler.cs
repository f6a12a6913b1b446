namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Called when memory activity completes asynchronously.
    /// </summary>
    /// <param name="sender">Sender of the event</param>
    /// <param name="daisyChainIndex">DConly</param>
    /// <param name="memory">The memory which was modified.</param>
    /// <param name="offset">Starting offset, in memory, at which the write occurred.</param>
    /// <returns>true if the event was handled otherwise false</returns>
    public delegate bool MemoryActivityHandler(MainDspCorePrimaryMadiPortDriver sender, int daisyChainIndex, uint[] memory, uint offset);
}
