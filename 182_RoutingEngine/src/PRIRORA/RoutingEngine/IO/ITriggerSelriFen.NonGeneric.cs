namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// A routable source of triggers (GPI states, MIDI messages, output actions), whatever the
    /// data it generates; <see cref="ITriggerSelriFen{TSourceActivityEventArgs}"/> names the data.
    /// </summary>
    public interface ITriggerSelriFen : IRoutable
    {
    }
}
