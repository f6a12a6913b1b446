using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib.Platform
{
    /// <summary>
    /// Controls the operating system's services through the Windows service control manager. A
    /// service that cannot be reached (none of that name, or no service control manager on this
    /// platform) is traced and left as it is.
    /// </summary>
    public class WindowsServiceManager : IServiceManagement
    {
        private static readonly TimeSpan StateTimeout = TimeSpan.FromSeconds(30);

        private readonly TraceSource trace;

        public WindowsServiceManager(TraceSource trace)
        {
            this.trace = trace;
        }

        public Task RestartServiceAsync(string serviceName)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var controller = new ServiceController(serviceName))
                    {
                        if (controller.Status.ToServiceStatus() != ServiceStatus.SERVICE_STOPPED)
                        {
                            controller.Stop();
                            controller.WaitForStatus(ServiceStatus.SERVICE_STOPPED.ToServiceControllerStatus(), StateTimeout);
                        }
                        controller.Start();
                        controller.WaitForStatus(ServiceStatus.SERVICE_RUNNING.ToServiceControllerStatus(), StateTimeout);
                        trace.TraceEvent(TraceEventType.Information, 0, "Service {0} restarted.", serviceName);
                    }
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Unable to restart service {0}: {1}", serviceName, e.Message);
                }
            });
        }
    }
}
