namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells of an entity whose parameters changed; they are read from the entity.
    /// </summary>
    public class ParametersEventArgs<T> : IdEventArgs<T>
    {
        public ParametersEventArgs(T id)
            : base(id)
        {
        }
    }
}
