namespace PRIRORA.GpiIO
{
    using RoutingEngine.IO;

    /// <summary>
    /// Summer of multiple Gpi signal sources.
    /// </summary>
    public sealed class GpiSourceSummer : SourceSummer<IGpiSource, GpiInputEventArgs>
    {
    }
}
