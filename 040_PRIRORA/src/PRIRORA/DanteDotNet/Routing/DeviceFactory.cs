using System;
using System.Threading.Tasks;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// Builds remote routing devices and disposes of them without blocking the caller: a device is
    /// opened by the devices' queue on the runtime thread, and disposed on a pool thread; the
    /// tasks end when that is done. The callbacks, when given, run on the task's thread at its
    /// start and end.
    /// </summary>
    public sealed class DeviceFactory
    {
        private readonly Devices devices;

        public DeviceFactory(Devices devices)
        {
            this.devices = devices;
        }

        /// <summary>
        /// Opens the named remote device; the task gives the device once it is open, or null if it
        /// could not be opened (the device is then disposed).
        /// </summary>
        public Task<RoutingDevice> BuildRemoteDeviceAsync(string deviceName, TaskCallbacks taskCallbacks)
        {
            var opened = new TaskCompletionSource<RoutingDevice>();
            var routingDevice = new RoutingDevice(devices);
            var openRequest = new OpenRemoteRequest(deviceName, DanteAPI.DomainHandler.IsInManagedDomain())
            {
                Callback = request => opened.TrySetResult(request.WasSuccessful ? routingDevice : null)
            };
            routingDevice.RequestOpenRemote(openRequest);

            return opened.Task.ContinueWith(task =>
            {
                taskCallbacks?.CallBegin();
                try
                {
                    if (task.Result == null)
                    {
                        routingDevice.Dispose();
                    }

                    return task.Result;
                }
                finally
                {
                    taskCallbacks?.CallEnd();
                }
            });
        }

        /// <summary>
        /// Disposes of the device on a pool thread; the task ends when it is disposed.
        /// </summary>
        public Task DisposeRoutingDeviceAsync(RoutingDevice routingDevice, TaskCallbacks taskCallbacks)
        {
            return Task.Run(() =>
            {
                taskCallbacks?.CallBegin();
                try
                {
                    routingDevice.Dispose();
                }
                finally
                {
                    taskCallbacks?.CallEnd();
                }
            });
        }
    }
}
