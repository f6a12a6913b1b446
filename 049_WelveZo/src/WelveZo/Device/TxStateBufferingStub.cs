/*
 * Base for buffering coordinators whose subclasses supply only IsBuffering, while the explicit
 * start, stop and auto-validate members throw NotSupportedException.
 */
using System;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
    internal abstract class TxStateBufferingStub : IBuffersTxComponentStates
    {
        public abstract bool IsBuffering { get; }

        /// <summary>
        /// Reachable only through an IBuffersTxComponentStates reference, since the implementation
        /// is explicit.
        /// </summary>
        bool IBuffersTxComponentStates.StartBuffering (object owner)
        {
            throw new NotSupportedException ();
        }

        bool IBuffersTxComponentStates.StopBuffering (object owner)
        {
            throw new NotSupportedException ();
        }

        void IBuffersTxComponentStates.SetAutoValidateDevice (bool autoSynchronise)
        {
            throw new NotSupportedException ();
        }
    }
}
