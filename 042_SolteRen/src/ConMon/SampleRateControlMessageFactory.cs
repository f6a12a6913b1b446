namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a device configuration control to modify device
    /// audio format configuration
    /// </summary>
    //FNV-1011.Implementation.ConMon.Services.Device.DeviceConfiguration.2.ControlMessage
    public sealed class SampleRateControlMessageFactory
    {
        #region Public Interfaces
        #endregion

        #region Infrastructure
        #endregion
    }
}
