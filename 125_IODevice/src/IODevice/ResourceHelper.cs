namespace IODevice
{
    using Utils;

    public interface ResourceHelper
    {
        /// <summary>
        /// Exposes the shared layout reader for callers that need it.
        /// </summary>
        ResourceLayoutPaneSite Services { get; }
    }
}
