/*
 * Exposes a ConnectionAddress string display, a ConnectionStatus LED and the LicensedFeature the
 * connection requires; the using static directive brings the nested LicensedFeature type into
 * scope from LicenceFeatures.
 */
using static PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device
{
    public interface IHasSerialConnection
    {
        ValueDisplayStringViewModel ConnectionAddress { get; }
        LedAssignerControlViewModel ConnectionStatus { get; }
        LicensedFeature RequiredLicenceForConnection { get; }
    }
}
