namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a device configuration control to reset the device
    /// </summary>
    //FNV-1011.Implementation.ConMon.Services.Device.DeviceConfiguration.4.ControlMessage
    public sealed class SystemResetControlMessageFactory
    {
        #region Public Interfaces
        #endregion

        #region Infrastructure
        #endregion
    }
}
