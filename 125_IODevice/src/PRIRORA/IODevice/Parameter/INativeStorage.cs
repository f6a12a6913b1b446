namespace PRIRORA.IODevice.Parameter
{
    /// <summary>
    /// Instances of this class are able to manage the storage and retrival of a platform-specific implementation of the value.
    /// </summary>
    public interface INativeStorage<TNativeValue>
    {
        /// <summary>
        /// Default host refresh implementation; all implementers *considered* to be volatile.
        /// </summary>
        /// <returns>State of this instance.</returns>
        bool RefreshNativeValue();

        /// <summary>
        /// Get current native (read: raw) value
        /// </summary>
        /// <param name="nativeValue">nativeValue value</param>
        /// <returns>True if the value is valid, false if not.  If the value is not valid, the initial value is supplied</returns>
        bool GetCurrentNativeValue( out TNativeValue nativeValue );

        /// <summary>
        /// Process a new raw value from the hardware/environment.
        /// </summary>
        /// <param name="nativeValue">Raw value from the environment service</param>
        /// <returns>
        /// True if the value is within the acceptable level; if false, the value is processed but the consumer
        /// should know that the value isn't viable.  Information regarding the boundaries can be retrieved from
        /// deriving classes and are device specific.
        /// </returns>
        bool ProcessNativeValue( TNativeValue nativeValue );
    }
}
