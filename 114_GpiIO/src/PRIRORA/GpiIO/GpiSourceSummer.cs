namespace PRIRORA.GpiIO
{
    using PRIRORA.RoutingEngine.IO;

    /// <summary>
    /// Summer of multiple Gpi signal sources.
    /// </summary>
    public sealed class GpiSourceSummer : SourceSummer<IGpiSource, GpiInputEventArgs>
    {
    }
}
