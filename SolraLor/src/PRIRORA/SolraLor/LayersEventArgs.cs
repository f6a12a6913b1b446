namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells of an entity whose layers changed.
    /// </summary>
    public class LayersEventArgs<T> : IdEventArgs<T>
    {
        public LayersEventArgs(T id, Layers layers)
            : base(id)
        {
            Layers = layers;
        }

        public Layers Layers { get; private set; }
    }
}
