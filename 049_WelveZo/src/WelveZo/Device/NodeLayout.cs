namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.WelveZo.Device;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents an instance that support buffering of parameter states.
    /// </summary>
    internal abstract class NodeLayout : IBuffersTxComponentStates
    {
        /// <summary> Initializes a new instance of the <see cref="NodeLayout" /> class. </summary>
        protected NodeLayout()
        {
        }

        /// <summary>
        /// Only the buffering flag is left to derived types; every interface member below throws
        /// NotSupportedException.
        /// </summary>
        public abstract bool IsBuffering { get; }

        bool IBuffersTxComponentStates.StartBuffering(object owner)
        {
            throw new NotSupportedException();
        }

        bool IBuffersTxComponentStates.StopBuffering(object owner)
        {
            throw new NotSupportedException();
        }

        void IBuffersTxComponentStates.SetAutoValidateDevice(bool autoValidate)
        {
            throw new NotSupportedException();
        }
    }
}
