using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// A device data source that retrieves and unretrieves network parameters to/from the device object model
    /// </summary>
    internal static class DeploymentLoaderMemoryResolver
    {
        #region Static Fields
        /// <summary>An array of device parameter ids that carry a channel ownership attribute</summary>
        private static readonly DeviceParameterId[] ownershipParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null)
            .Select(entry => entry.Key)
            .ToArray();
        #endregion Static Fields
    }
}
