using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    public interface ITransmittedChannel
    {
        /// <summary>
        /// Synchronously refreshes the value in the hardware instance of 
        /// <see cref="INamed.DefaultNameParameter"/> via <see cref="INamed.RefreshDefaultName"/>
        /// </summary>
        void RefreshDefaultName();
    }
}
