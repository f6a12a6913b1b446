namespace PRIRORA.WelveZo.Device
{
    using System;
    using PRIRORA.WelveZo.Device;

    /// <summary>
    ///   Implements the <see cref="IBuffersTxComponentStates" /> interface without supporting any of the
    ///   State Buffering operations.
    /// </summary>
    internal abstract class BuffersTxComponentStatesBase : IBuffersTxComponentStates
    {
        #region Implemented Interfaces

        #region IBuffersTxComponentStates

        /// <summary>
        ///   Gets a value indicating whether the System is Buffering States or not.
        /// </summary>
        public abstract bool IsBuffering { get; }

        /// <summary>
        ///   Starts State Buffering; not supported.
        /// </summary>
        /// <param name="token">
        ///   The object (Identity Token) that corresponds to the starting of this Session.
        /// </param>
        /// <returns>
        ///   A value indicating whether the System State has changed by this request.
        /// </returns>
        bool IBuffersTxComponentStates.StartBuffering(object token)
        {
            // Derived classes that buffer must provide their own implementation, because these
            // explicit members always throw.
            throw new NotSupportedException();
        }

        /// <summary>
        ///   Stops State Buffering; not supported.
        /// </summary>
        /// <param name="token">
        ///   The object (Identity Token) that corresponds to the starting of this Session.
        /// </param>
        /// <returns>
        ///   A value indicating whether the System State has changed by this request.
        /// </returns>
        bool IBuffersTxComponentStates.StopBuffering(object token)
        {
            // A caller that stops buffering in a finally block, as the synchroniser does, gets
            // this exception from the finally block and loses any exception thrown in its try
            // block.
            throw new NotSupportedException();
        }

        /// <summary>
        ///   Sets whether Devices are Validated and data-synchronised when
        ///   their status changes to OK; not supported.
        /// </summary>
        void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate)
        {
            // Auto-validation cannot be set through this base; every call throws.
            throw new NotSupportedException();
        }

        #endregion

        #endregion
    }
}
