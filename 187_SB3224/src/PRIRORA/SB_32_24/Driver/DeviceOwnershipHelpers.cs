/*
 * Provides ownership helpers for channel parameters. The ID array is computed once, when the type
 * initialises. It keeps each DeviceParameterId whose ChannelOwnershipMacroAttribute lookup returns
 * a non-null value.
 */
namespace PRIRORA.SB_32_24.Driver {
  using System.Linq;

  using PRIRORA.WelveZo.Ownership;
  using PRIRORA.SolraLor.Parameter;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Ownership;
  using PRIRORA.TempestDante.IODevice.Ownership.Control;
  using PRIRORA.UtilsLib;

  using IOParameter = PRIRORA.IODevice.Parameter;

  internal static class DeviceOwnershipHelpers {
    private static readonly DeviceParameterId[] _controllableTokenParameterIds =
      AttributeHelpers.GetFromEnumEntries<DeviceParameterId,
                                          PRIRORA.TempestDante.JalveVik.Annotations.ChannelOwnershipMacroAttribute
      >().
        Where(a => a.Value != null).
        Select(a => a.Key).
        ToArray();

    /// <summary>
    /// Reads the ownable's OwnershipContext directly; the type parameter only constrains callers.
    /// </summary>
    private static IOwnershipContext GetOwnershipContext<TDeviceParameterIdType>(IOwnable parameter)
      where
      #region Where
      TDeviceParameterIdType : IOParameter.IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
      #endregion
    {
      return parameter.OwnershipContext;
    }

    private sealed class OwnershipDomainFilter<TDeviceParameterIdType>
      where TDeviceParameterIdType : IOParameter.IHostsDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO {
      public DomainId DomainId;

      /// <summary>
      /// An IO with no ownership domain is rejected; otherwise it passes only when its domain
      /// equals DomainId exactly.
      /// </summary>
      public bool Filter(DanteDeviceIO d) {
        DomainId? domainId = d.OwnershipDomainId;
        if (domainId != null) {
          return domainId.Value == this.DomainId;
        }

        return false;
      }
    }
  }
}
