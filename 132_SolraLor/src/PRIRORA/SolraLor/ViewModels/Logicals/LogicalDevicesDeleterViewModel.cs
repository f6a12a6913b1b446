/*
 * Removes a logical device by asking the remote logicals factory service, asynchronously, to
 * destroy the logical at its domain address.
 */
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.RemotingFramework;
using PRIRORA.UIFramework;

namespace PRIRORA.SolraLor.ViewModels.Logicals
{
    public class LogicalDevicesDeleterViewModel : ViewModel
    {
        public LogicalDevicesDeleterViewModel()
        {

        }

        public void DeleteLogicalDevice(LogicalDeviceViewModel logicalDevice)
        {
            // A null device is silently ignored, so no service call is made.
            if (logicalDevice == null)
                return;

            // The address is read now, before the asynchronous call runs.
            var domainAddress = logicalDevice.Domain.Domain.Address;

            Imports.Instance.AccessServiceAsync<Remote.Logicals.ILogicalsFactoryService>(
              (service) =>
              {
                  // The server will remove the specified logical.
                  service.DestroyLogical(domainAddress);
              }
            );
        }



    }
}
