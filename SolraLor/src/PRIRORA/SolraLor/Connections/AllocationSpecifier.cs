namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// A request for a channel of a connection, for a signal; protocols' allocators fill in
    /// what they allocate on their own kind of request.
    /// </summary>
    public abstract class AllocationSpecifier
    {
        protected AllocationSpecifier(Connection connection, Signals signal)
        {
            Connection = connection;
            Signal = signal;
        }

        public Connection Connection { get; private set; }

        public Signals Signal { get; private set; }
    }
}
