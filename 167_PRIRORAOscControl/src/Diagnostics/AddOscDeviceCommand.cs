/*
 * Defines a console command that parses an IP address and two UDP ports from user arguments,
 * builds a TranslatingOscDevice from them and registers it with the OscDevices singleton, printing
 * the outcome. Each check returns early with a message, so a device is only created once all three
 * arguments have parsed.
 */
using System;
using System.Net;
using PRIRORA.CmdInterp;

namespace PRIRORA.OscControl.Diagnostics
{
    internal static class AddOscDeviceCommand
    {
        /// <summary>
        /// The argument names given here are the constants below, and the callback reads values
        /// back by those same names.
        /// </summary>
        public static Cmd Cmd { get; } = new Cmd(
            "RegisterDevice",
            "Registers an OSC device.",
            Callback,
            new MandatoryArgument(IpAddressArgument, "The IP address of the OSC device."),
            new MandatoryArgument(RemoteReceivePortArgument, "The port the remote device listens to."),
            new MandatoryArgument(RemoteSendPortArgument, "The port that the remote device sends packets to.")
        );

        private const string IpAddressArgument = "IpAddress";
        private const string RemoteReceivePortArgument = "RemoteReceiveUdpPort";
        private const string RemoteSendPortArgument = "RemoteSendUdpPort";

        private static void Callback(UserArgumentValues args)
        {
            // Check the provided IP address
            if (!args.GetValueForArgument(IpAddressArgument, out var ipAddressString) || !IPAddress.TryParse(ipAddressString, out var ipAddress))
            {
                Console.WriteLine("No or invalid IP address provided.");
                return;
            }

            // Check the provided remote port value
            if (!args.GetUshortValueForArgument(RemoteReceivePortArgument, out var remoteReceivePort))
            {
                Console.WriteLine("No or invalid remote receive port provided.");
                return;
            }

            if (!args.GetUshortValueForArgument(RemoteSendPortArgument, out var remoteSendPort))
            {
                Console.WriteLine("No or invalid remote send port provided.");
                return;
            }

            // The remote send port fills the third constructor slot (localIncomingPort) and the
            // remote receive port the fourth (hostRxPort). The raw string, not the parsed
            // IPAddress, is what gets passed on.
            var device = new TranslatingOscDevice("Test Device", ipAddressString, remoteSendPort , remoteReceivePort);
            // A false result is reported and the method returns without using the new device any
            // further.
            if (!OscDevices.Instance.RegisterDevice(device, true))
            {
                Console.WriteLine("Failed to register new OscDevice with IP address {0}.", ipAddress);
                return;
            }

            Console.WriteLine("Successfully registered a new OscDevice for IP address {0}", ipAddress);
        }
    }
}
