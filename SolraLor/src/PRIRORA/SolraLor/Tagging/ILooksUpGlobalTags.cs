namespace PRIRORA.SolraLor.Tagging
{
    /// <summary>
    /// Finds the network's global tags by id, to resolve <see cref="GlobalTagReference"/>s.
    /// </summary>
    public interface ILooksUpGlobalTags
    {
        /// <summary>
        /// The tag with the id, or null.
        /// </summary>
        GlobalTag GetByUid(int uid);
    }
}
