/*
 * Declares a component that exposes a device driver callers can read or replace.
 */
namespace PRIRORA.IODevice.GenericControl
{
    public interface IDeviceControlComponent
    {
        /// <summary>
        /// 獲取或修改DeviceDriver。
        /// </summary>
        DeviceDriverBase DeviceDriver { get; set; }
    }
}
