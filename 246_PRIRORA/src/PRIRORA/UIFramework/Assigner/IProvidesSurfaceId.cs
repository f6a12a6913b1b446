using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Gives the surface this program works for (110's SurfaceIdProvider follows the network
    /// connection manager's), which AssignerControlViewModel stamps on the values its controls send.
    /// </summary>
    public interface IProvidesSurfaceId
    {
        /// <summary>The surface, or null while none is known.</summary>
        SurfaceId? GetSurfaceId();
    }
}
