/*
 * Implements the transmit-state buffering interface with StartBuffering, StopBuffering and
 * SetAutoValidateDevice throwing NotSupportedException. Only IsBuffering is left abstract for
 * subclasses, so such a type can report buffering but not control it.
 */
using PRIRORA.WelveZo.Device;
using System;

namespace PRIRORA.WelveZo.Device
{
    internal abstract class PageHelperDriveConverter : IBuffersTxComponentStates
    {
        #region IBuffersTxComponentStates

        bool IBuffersTxComponentStates.StartBuffering(object requester)
        {
            throw new NotSupportedException();
        }

        bool IBuffersTxComponentStates.StopBuffering(object requester)
        {
            throw new NotSupportedException();
        }

        public abstract bool IsBuffering { get; }

        void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate)
        {
            throw new NotSupportedException();
        }

        #endregion IBuffersTxComponentStates
    }
}
