using System;
using System.ServiceProcess;

namespace PRIRORA.UtilsLib.Platform
{
    /// <summary>
    /// Reads and waits for the state of an operating system service through the Windows service
    /// control manager (the start of TempestDante checks its Dante services with these). A service
    /// that cannot be reached (none of that name, or no service control manager on this platform)
    /// counts as stopped.
    /// </summary>
    public static class ServiceManagementExtensions
    {
        public static ServiceStatus GetServiceStatus(this IServiceManagement serviceManagement, string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    return controller.Status.ToServiceStatus();
                }
            }
            catch (Exception)
            {
                return ServiceStatus.SERVICE_STOPPED;
            }
        }

        /// <summary>
        /// Waits up to the given time for the service to reach the status, and returns the status
        /// it has then.
        /// </summary>
        public static ServiceStatus WaitForServiceStatus(this IServiceManagement serviceManagement, string serviceName, ServiceStatus status, int timeoutMilliseconds)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    try
                    {
                        controller.WaitForStatus(status.ToServiceControllerStatus(), TimeSpan.FromMilliseconds(timeoutMilliseconds));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                    }
                    controller.Refresh();
                    return controller.Status.ToServiceStatus();
                }
            }
            catch (Exception)
            {
                return ServiceStatus.SERVICE_STOPPED;
            }
        }
    }
}
