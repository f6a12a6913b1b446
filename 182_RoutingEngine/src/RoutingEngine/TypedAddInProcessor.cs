namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Passes null to the base and processes every batch as a no-op.
    /// </summary>
    abstract class TypedAddInProcessor<TEventArgs> : AddInProcessor<TEventArgs>
    {
        protected TypedAddInProcessor()
            : base(null)
        {
        }

        protected override void ExitXmlFile(TEventArgs[] batch)
        {
        }
    }
}
