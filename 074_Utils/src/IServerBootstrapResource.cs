namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Interface for composition time resources. 
    /// </summary>
    public interface IServerBootstrapResource
    {
        /// <summary>
        /// Initialize this resource by composing it into the container.
        /// </summary>
        void Initialize();
    }
}
