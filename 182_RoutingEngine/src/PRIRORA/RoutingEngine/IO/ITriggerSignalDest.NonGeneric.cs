namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// A routable destination of triggers, whatever the data it takes;
    /// <see cref="ITriggerSignalDest{TTriggerSelriFen, TSourceActivityEventArgs}"/> names the
    /// sources that feed it.
    /// </summary>
    public interface ITriggerSignalDest : IRoutable
    {
    }
}
