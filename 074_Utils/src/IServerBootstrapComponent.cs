namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Interface for System.UtilsLib components that participate in composition time.
    /// </summary>
    public interface IServerBootstrapComponent
    {
        /// <summary>
        /// Initialize the type this object is composed into the parts collection.
        /// </summary>
        void Initialize();
    }
}
