using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    /// The type of the device detected on a Blacklight port (its "BlacklightDeviceType" control).
    /// </summary>
    public sealed class BlacklightDeviceTypeViewModel : EnumAssignerControlViewModel<BlacklightDeviceType>
    {
    }
}
