using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.BlacklightIIBridge.Annotations;

namespace PRIRORA.BlacklightIIBridge
{
    /// <summary>Device parameter identifiers.</summary>
    [InitialVersionFeature]
    public enum DeviceParameterId
    {
        /// <summary>The name of the device.</summary>
        [ReadOnly(true)]
        Name = 0,
    }
}
