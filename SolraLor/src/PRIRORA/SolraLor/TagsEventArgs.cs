using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells of an entity whose tags changed; carries the whole new set.
    /// </summary>
    public class TagsEventArgs<T> : IdEventArgs<T>
    {
        public TagsEventArgs(T id, ITag[] tags)
            : base(id)
        {
            Tags = tags;
        }

        public ITag[] Tags { get; private set; }
    }
}
