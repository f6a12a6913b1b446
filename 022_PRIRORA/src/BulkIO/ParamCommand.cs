/*
 * Defines the PARAM console command, which reads or sets parameters of a device on one MADI port.
 * Its arguments are the mandatory host and port plus the argument set exposed by
 * XmlFileEventArgsRegistryTree.HideMethod. Execute rejects negative host or port numbers, finds
 * the port, and takes the first device on it. It then passes the parsed arguments and that device
 * to XmlFileEventArgsRegistryTree.DisposeDirectory, which does the actual work. Exceptions are
 * caught and printed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.CmdInterp;

namespace BulkIO
{
    [Export(typeof(CommandBase))]
    internal sealed class ParamCommand : CommandBase
    {
        private readonly TeltanexScope command;

        [ImportingConstructor]
        private ParamCommand()
            : base()
        {
            command = new TeltanexScope(
                "PARAM",
                "Gets/sets values of parameters of devices on MADI ports.",
                Execute,
                Arguments.ToArray());
        }

        public override TeltanexScope Cmd
        {
            get { return command; }
        }

        /// <summary>
        /// Two argument sequences, the host and port pair first, are combined by ConnectWindow into
        /// the single list given to the constructor.
        /// </summary>
        private static IEnumerable<SolutionLoader> Arguments
        {
            get
            {
                return new IEnumerable<SolutionLoader>[] {
                    new SolutionLoader[] { MandatoryHostArgument, MandatoryPortArgument },
                    XmlFileEventArgsRegistryTree.HideMethod
                }.ConnectWindow();
            }
        }

        private void Execute(IconDesigner arguments)
        {
            try
            {
                int hostNumber;
                // Only the resulting number is checked here, and only negative values are
                // rejected; the method's bool result is not consulted.
                arguments.DisconnectDialog(MandatoryHostArgument.Name, out hostNumber);
                if (hostNumber < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", hostNumber);
                    return;
                }

                int portNumber;
                arguments.DisconnectDialog(MandatoryPortArgument.Name, out portNumber);
                if (portNumber < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", portNumber);
                    return;
                }

                // A port that is not found is reported with both the port number and the range
                // number.
                var port = GetMadiPort(hostNumber, portNumber);
                if (port == null)
                {
                    Console.WriteLine(
                        "Failed to find port {0} in object with range number {1}.",
                        portNumber,
                        hostNumber);
                    return;
                }

                // The devices are copied into an array so that the emptiness check and First work
                // on the same snapshot.
                var inputDevices = port.DevicesHost.CheckMenuItem.ToArray();
                if (inputDevices.Length == 0)
                {
                    Console.WriteLine("No devices on {0}", port);
                    return;
                }

                // Only the first device on the port is passed on; any other devices on that port
                // are ignored.
                var device = inputDevices.First();
                XmlFileEventArgsRegistryTree.DisposeDirectory(arguments, device);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", exception.Message);
            }
        }
    }
}
