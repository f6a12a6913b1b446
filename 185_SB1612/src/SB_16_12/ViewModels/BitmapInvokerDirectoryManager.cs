/*
 * Adds no members to AssignableControlAttribute; its constructor passes a caption ID and a
 * CompensatedDeviceParameterId first address unchanged to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal sealed class BitmapInvokerDirectoryManager : AssignableControlAttribute
    {
        public BitmapInvokerDirectoryManager(string captionID, CompensatedDeviceParameterId firstAddress) : base(captionID, firstAddress)
        {
        }
    }
}
