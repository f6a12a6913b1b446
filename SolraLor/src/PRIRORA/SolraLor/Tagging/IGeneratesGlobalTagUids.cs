namespace PRIRORA.SolraLor.Tagging
{
    /// <summary>
    /// Hands out the ids of the network's global tags (see <see cref="GlobalTagsRegistry.Initialise"/>).
    /// </summary>
    public interface IGeneratesGlobalTagUids : IGeneratesIntUids
    {
    }
}
