/*
 * Connects Dante device drivers to the keepalive server of the current Client, so that each
 * driver's DeviceNetworkStatus follows the device's presence on the network. AddDeployment sets
 * the server through the Server property, which moves the status-update subscription from the old
 * server to the new one. HideDisk starts monitoring a driver's device name or, if the name is
 * already monitored, copies its current status into the driver. ListDirectory stops monitoring
 * only when no other local driver has that name. Each status event is passed to every local driver
 * with the reported name, and JoinIcon stops monitoring names the lookup no longer knows.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice

{

    [Export(typeof(ImageConditionInfo))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class PackageInfoConditionInfo : ImageConditionInfo
    {

        /// <summary>
        /// Imports the device driver lookup.
        /// </summary>
        readonly DeviceDriverLookup deviceDriverLookup;

    

        /// <summary>
        /// Backing field; assigned only through Server, so the event subscription stays in step
        /// with it.
        /// </summary>
        KeepaliveServer keepaliveServer;


        [ImportingConstructor]
        PackageInfoConditionInfo(DeviceDriverLookup driverLookup)
        {

            deviceDriverLookup = driverLookup;

        }



        static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Comms.DevicesKeepaliveConfig", SourceLevels.Information);




        KeepaliveServer Server
        {
            get { return keepaliveServer; }
            set
            {

                // Assigning the current server again, including null twice, leaves the
                // subscription untouched.
                if (keepaliveServer == value) return;

                // The old server is unsubscribed first, so its events stop changing driver status
                // after the switch.
                if (keepaliveServer != null)
                    keepaliveServer.DeviceStatusUpdated -= OnDeviceStatusUpdated;

                keepaliveServer = value;

                if (keepaliveServer != null)
                    keepaliveServer.DeviceStatusUpdated += OnDeviceStatusUpdated;

            }
        }

        /// <summary>
        /// Built anew from the lookup on each read, so it reflects the drivers present at that
        /// moment.
        /// </summary>
        HashSet<string> KnownDeviceNames { get { return new HashSet<string>(deviceDriverLookup.AllDevices.Select(driver => driver.Name).Distinct()); } }


        public void HideDisk(DanteDeviceDriver driver)
        {
            // A null driver or a missing server only logs an error, and the driver's status is
            // left as it is.
            if (driver == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Device Driver is Null.");
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "Configuring Keepalive for device ({0})", driver.Name);

            var deviceName = driver.Name;

            if (Server == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is Null.");
                return;
            }

            if (Server.IsMonitoringDevice(deviceName))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Keepalive is already configured, so finding out the current state of the device.");

                // A monitored name whose status is still unknown (null) counts as Offline.
                driver.DeviceNetworkStatus = Server.GetDeviceNetworkStatus(deviceName) ?? DeviceNetworkStatus.Offline;
                return;
            }

            // Newly started monitoring leaves the status unchanged until the server reports one;
            // if monitoring can't start, the driver is marked Offline.
            if (Server.StartMonitoringDevice(deviceName))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Keepalive server started monitoring device.");
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure keep-alive for Dante device \"{0}\".", deviceName);
                driver.DeviceNetworkStatus = DeviceNetworkStatus.Offline;
            }
        }

        public void ListDirectory(DanteDeviceDriver driver)
        {
            var deviceName = driver.Name;

            // Except removes this driver, so monitoring continues when any other local driver has
            // the same name; for example, with two drivers named "Stage", removing one keeps
            // "Stage" monitored.
            if (deviceDriverLookup.GetDeviceDrivers(deviceName, includeRemote: false).Except(new[] { driver }).Any())
            {
                /* do nothing; another device driver is managing the named device */
            }
            else
            {
                StopMonitoring(deviceName);
            }
        }

        void StopMonitoring(string deviceName)
        {
            // With no server there is nothing to stop; a failed stop only logs a warning.
            if (Server == null)
                return;

            if (Server.StopMonitoringDevice(deviceName))
                return;

            trace.TraceEvent(TraceEventType.Warning, 0, "Failed to deconfigure keep-alive for Dante device \"{0}\".", deviceName);
        }

        void UpdateDeviceNetworkStatus(string deviceName, DeviceNetworkStatus status)
        {
            var drivers = deviceDriverLookup.GetDeviceDrivers(deviceName, includeRemote: false);

            // Names with no local driver are dropped without logging.
            if (drivers.Length == 0)
                return;

            trace.TraceEvent(TraceEventType.Information, 0, "Dante keep-alive system reports that device \"{0}\" has entered the {1} state.", deviceName, status.ToString().ToLower());

            foreach (var driver in drivers)
                driver.DeviceNetworkStatus = status;
        }


        public void JoinIcon()
        {

            if (keepaliveServer == null)
                return;

            // Taken once, because each read of KnownDeviceNames rebuilds the set; this keeps the
            // filter from rebuilding it for every name.
            var knownNames = KnownDeviceNames;
            foreach (var deviceName in keepaliveServer.DeviceNames.Where(name => !knownNames.Contains(name)))
                StopMonitoring(deviceName);

        }


        void OnDeviceStatusUpdated(object sender, DeviceStatusEventArgs e)
        {

            trace.TraceEvent(TraceEventType.Verbose, 0, "KeepaliveServer_DeviceStatusUpdated({0})", e);

            UpdateDeviceNetworkStatus(e.DeviceName, e.Status);

        }


        void ImageConditionInfo.AddDeployment(Client client)
        {

            // A null client clears the server, which also detaches the status handler.
            Server = client != null ? client.KeepaliveServer : null;

        }


    }

}
