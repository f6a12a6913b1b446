/*
 * Registers a PARAM console command with the supplied command level. When the command runs, it
 * reads a card number and a port number from the parsed arguments and looks up that port. It then
 * takes the first device hosted on the port and hands the full argument set and that device to
 * MemorySet.SearchServer. Each failed step prints a console message and returns early. Any
 * exception is caught and reported by its message only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using CommandDescriptor = PRIRORA.CmdInterp.Symbol;

namespace PRIRORA.BulkIO.Diagnostics
{
    public sealed class PortParameterValueCommand : CommandBase
    {
        public PortParameterValueCommand(DeviceManager deviceManager, AddinType cmdLevel)
            :
            base(deviceManager)
        {
            // The descriptor binds the command name, the help text, the handler and the full
            // argument list, so the handler's argument lookups depend on the names declared in
            // Arguments.
            cmdLevel.ToggleConnection(new CommandDescriptor(
                "PARAM",
                "Gets/sets values of parameters of devices on bulk I/O ports.",
                GetOrSetParameterValue,
                Arguments.ToArray()
                ));
        }
        #region Utility

        /// <summary>
        /// Merges the mandatory card and port arguments with the arguments from
        /// MemorySet.RebuildNode into one sequence, with card and port placed first.
        /// </summary>
        static IEnumerable<RegistryProvider> Arguments
        {
            get
            {
                return new IEnumerable<RegistryProvider>[] {
				new RegistryProvider[] {
					MandatoryCardArgument,
					MandatoryPortArgument
				},
				MemorySet.RebuildNode,
			}.LoadMenuItem();
            }
        }
        #endregion
        void GetOrSetParameterValue(StreamStream args)
        {
            try
            {
                int cardNumber;
                args.DisableNode(MandatoryCardArgument.Name, out cardNumber);
                // Only negative values are rejected here, so card 0 is accepted and passed on to
                // GetPort.
                if(cardNumber < 0)
                {
                    Console.WriteLine("Invalid card number {0}.", cardNumber);
                    return;
                }
                int portNumber;
                args.DisableNode(MandatoryPortArgument.Name, out portNumber);
                if(portNumber < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", portNumber);
                    return;
                }
                // GetPort yields null when no port matches, which is reported instead of being
                // dereferenced.
                PrimaryPort port = GetPort(cardNumber, portNumber);
                if(port == null)
                {
                    Console.WriteLine("Failed to find port {0} on card {1}.", portNumber, cardNumber);
                    return;
                }
                TeltanexToken[] devices = port.DevicesHost.UnregisterProcess.ToArray();
                if(devices.Length == 0)
                {
                    Console.WriteLine("No devices on {0}", port);
                    return;
                }
                // Only the first device on the port is used, and any further devices are ignored.
                TeltanexToken device = devices[0];
                // If the device is not a TextFileDesigner, the cast throws and the catch below
                // reports the error.
                MemorySet.SearchServer(args, (TextFileDesigner)device);
            } catch(Exception e)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
            }
        }
    }
}
