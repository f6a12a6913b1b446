/*
 * Base class for diagnostic commands that act on a device named by the user. Subclasses supply
 * Cmd, and their handlers call GetExistingDeviceFromArg, GetExistingDevice or
 * GetOrOpenConnectionToDevice. Lookups search the open routing devices for a browsed name that
 * matches case-insensitively and print a message when none does. Opening a new connection waits up
 * to 3 seconds for the device to become active, then waits a further second for it to settle.
 */
using PRIRORA.CmdInterp;
using System;
using System.Linq;
using System.Threading;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics.Routing
{
    public abstract class Command
    {
        /// <summary>
        /// The command.
        /// </summary>

        public abstract Cmd Cmd { get; }

        /// <summary>
        /// Common code for getting an existing connection to a device
        /// from args.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>

        protected RoutingDevice GetExistingDeviceFromArg(UserArgumentValues args)
        {
            PriroraAssert.Assert(args != null, "args != null");

            // The name is passed on as it comes out; a null or empty name makes GetExistingDevice
            // return null without printing anything.
            args.GetValueForArgument(CommonDiagnostics.DeviceNameArgName, out string deviceName);

            return GetExistingDevice(deviceName);
        }

      /// <summary>
      /// Common code for getting an existing connection to a device from a device name.
      /// </summary>
      /// <param name="deviceName"></param>
      /// <returns></returns>
        protected RoutingDevice GetExistingDevice(string deviceName)
        {
            var matcher = new DeviceNameMatcher();

            matcher.deviceName = deviceName;

            if (string.IsNullOrEmpty(matcher.deviceName)) return null;

            // FirstOrDefault returns the first open device whose browsed name matches, so for
            // example "Stage-Box" matches "stage-box".
            var device = RoutingDevice.GetAllOpenRoutingDevices().FirstOrDefault(matcher.Matches);

            if (device == null)
            {
              Console.WriteLine($"No existing connection to any device with name \"{matcher.deviceName}\".");
            }

            return device;
        }

        private RoutingDevice OpenNewConnection(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName)) return null;

            var device = DanteAPI.Devices.OpenRemoteDevice(deviceName);

            if (device == null)
            {
                Console.WriteLine($"Dante routing system failed to open new connection to \"{deviceName}\".");

                return null;
            }

            // TickCount is in milliseconds; if the loop starts at 10,000, it gives up once it
            // reads more than 13,000.
            var startTicks = System.Environment.TickCount;

            while (device.State != DeviceState.Active)
            {
                const int timeoutMs = 3000;

                if (System.Environment.TickCount - startTicks > timeoutMs)
                {
                    Console.WriteLine($"Timed-out waiting for \"{deviceName}\" to resolve and become active.");

                    return null;
                }

                // The loop yields the thread instead of sleeping, polling State until the device
                // becomes Active.
                Thread.Yield();
            }

            WaitForDeviceToSettle();

            Console.WriteLine($"Opened new connection to \"{deviceName}\".");

            return device;
        }

        /// <summary>
        /// Spins for one second after the device has become active, yielding the thread on each
        /// pass.
        /// </summary>
        private static void WaitForDeviceToSettle()
        {
            var startTicks = System.Environment.TickCount;

            while (System.Environment.TickCount - startTicks < 1000)
            {
                Thread.Yield();
            }
        }

        /// <summary>
        /// An existing connection is preferred, and a new one is opened only when none matches, so
        /// the not-found message is printed before the open is attempted.
        /// </summary>
        protected RoutingDevice GetOrOpenConnectionToDevice(string deviceName)
        {
            return GetExistingDevice(deviceName) ?? OpenNewConnection(deviceName);
        }
        
        /// <summary>
        /// Holds the wanted name so that its Matches method can be passed to FirstOrDefault as the
        /// predicate.
        /// </summary>
        private sealed class DeviceNameMatcher
        {
            public string deviceName;

            public DeviceNameMatcher()
            {
            }

            internal bool Matches
              (
                RoutingDevice device
              )
            {
                return device.Names.BrowsedName.Equals(this.deviceName, StringComparison.OrdinalIgnoreCase);
            }
        }

    }
}
