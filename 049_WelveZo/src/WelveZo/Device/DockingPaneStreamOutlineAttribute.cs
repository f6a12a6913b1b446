/*
 * Abstract base that implements IBuffersTxComponentStates in name only. Its explicit start, stop
 * and auto-validate members throw NotSupportedException, and only IsBuffering is left for
 * subclasses.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using global::PRIRORA.WelveZo.Device;

    internal abstract class DockingPaneStreamOutlineAttribute : IBuffersTxComponentStates
    { 
        /// <summary>
        /// Gets a value indicating if notifications are being buffered.
        /// </summary>
        public abstract bool IsBuffering
        {
            get;
        }

        /// <summary>
        /// Explicit implementation, so the throw is reached only through the interface.
        /// </summary>
        bool IBuffersTxComponentStates.StartBuffering(object owner)
        {
            throw new NotSupportedException();
        }

        bool IBuffersTxComponentStates.StopBuffering(object owner)
        {
            throw new NotSupportedException();
        }

        void IBuffersTxComponentStates.SetAutoValidateDevice(bool enabled)
        {
            throw new NotSupportedException();
        }
    }
}
