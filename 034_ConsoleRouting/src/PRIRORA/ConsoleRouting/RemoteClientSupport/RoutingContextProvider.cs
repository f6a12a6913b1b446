namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <summary>
    /// Interface for a type that directly controls a context.
    /// </summary>
    public abstract class RoutingContextProvider
    {
        /// <summary>
        /// The context name becomes the base name of all the routing assigner functions created for
        /// it.
        /// </summary>
        private readonly string context;

        protected RoutingContextProvider(string name)
        {
            context = name;
        }

        public string Context
        {
            get { return context; }
        }
    }
}
