namespace PRIRORA.SolraLor.Tagging
{
    /// <summary>
    /// A tag an entity of the network carries: a local <see cref="Tag"/> of its own, or a
    /// <see cref="GlobalTagReference"/> to one of the network's <see cref="GlobalTag"/>s.
    /// </summary>
    public interface ITag
    {
        string Name { get; }
    }
}
