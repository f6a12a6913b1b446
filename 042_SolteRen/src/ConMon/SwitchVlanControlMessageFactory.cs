namespace SolteRen.ConMon
{
    /// <summary>
    /// Provides a static interface for creating a device configuration control to sets the device's
    /// (aka switch's) AVB VLAN ID
    /// </summary>
    //FNV-1011.Implementation.ConMon.Services.Device.DeviceConfiguration.8.ControlMessage
    public sealed class SwitchVlanControlMessageFactory
    {
        #region Public Interfaces
        #endregion

        #region Infrastructure
        #endregion
    }
}
