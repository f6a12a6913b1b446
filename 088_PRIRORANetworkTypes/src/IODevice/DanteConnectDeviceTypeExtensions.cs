namespace PRIRORA.NetworkTypes.IODevice
{
    public static class DanteConnectDeviceTypeExtensions
    {
        /// <summary>
        /// Tests if the specified danteConnectDeviceType is a Dante Connect bridge device.
        /// </summary>
        /// <param name="danteConnectDeviceType"></param>
        /// <returns>true or false</returns>
        public static bool IsBridgeDeviceType(this DanteConnectDeviceType danteConnectDeviceType)
        {
            // Only VTE1 counts as a bridge; any other Dante Connect type returns false.
            return  danteConnectDeviceType == DanteConnectDeviceType.VTE1;
        }
    }
}
