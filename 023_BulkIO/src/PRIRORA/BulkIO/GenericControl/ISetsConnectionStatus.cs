namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// Implemented by objects that, when handed an connection event, respond by either connecting or disconnecting.
    /// </summary>
    /// <typeparam name="TId">
    /// Type of the id parameter, typically the type of the object
    /// </typeparam>
    public interface ISetsConnectionStatus<in TId>
    {
        /// <summary>
        /// Control switching between connected and disconnected states.
        /// </summary>
        /// <param name="id">
        /// identity of the connection
        /// </param>
        /// <param name="status">
        /// True to connect, false to disconnect.
        /// </param>
        void SetConnectionStatus(TId id, bool status);
    }
}
