namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Interface for types that manage composition bootstrap objects.
    /// </summary>
    public interface IServerBootstrapContainer
    {
        /// <summary>
        /// Reset the global composition container.
        /// </summary>
        void Reset();

        /// <summary>
        /// Terminate any composition time resources.
        /// </summary>
        void Free();
    }
}
