/*
 * Contract for one adapter's receiver: its id, current IP and hardware settings, and change
 * notifications.
 */
using System.ServiceModel;

namespace PRIRORA.NetworkUtils
{
  public interface IAdapterChangeReceiver
  {
    string GuidStr { get; }

    NetAdapterId Id { get; }

    IpSettings CurrentIpSettings { get; }

    HwSettings CurrentHwSettings { get; }

    void HardwareSettingsChanged(HwSettings newHwSettings);

    void IpSettingsChanged(IpSettings newIpSettings);
  }
}
