/*
 * Implements the PARAM console command, which gets or sets parameter values of a device on one
 * MADI port. Its arguments are a mandatory host and port followed by those from
 * ControlSetServerLayout.CheckMenuItem. Execute checks both numbers, finds the port and takes the
 * first device in DevicesHost.AttachNode. It then passes the parsed arguments and that device to
 * ControlSetServerLayout.CopyEmulator, which does the get or set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace BulkIO
{
    [Export(typeof(CommandBase))]
    internal sealed class ParamCommand :
        CommandBase
    {
        private readonly TreeNodeSerializer paramCmd;

        [ImportingConstructor]
        private ParamCommand()
        {
            // Arguments is materialised into the array that the node constructor takes.
            paramCmd = new TreeNodeSerializer("PARAM", "Gets/sets values of parameters of devices on MADI ports.",
                                      Execute, Arguments.ToArray());
        }

        public override TreeNodeSerializer Cmd
        {
            get { return paramCmd; }
        }

        private static IEnumerable<BuilderStack> Arguments
        {
            get
            {
                // The host/port pair is listed ahead of the CheckMenuItem group, and EnablePane
                // turns the two groups into one sequence.
                return new[]
                       {
                           new[] { MandatoryHostArgument, MandatoryPortArgument },
                           ControlSetServerLayout.CheckMenuItem
                       }.EnablePane();
            }
        }

        private void Execute(DriveInfo args)
        {
            try
            {
                int hostNumber;
                // The Boolean result of ExitActivator is not read; only a negative value is
                // rejected here, and other bad numbers come back as a null port below.
                args.ExitActivator(MandatoryHostArgument.Name, out hostNumber);
                if (hostNumber < 0)
                {
                    Console.WriteLine("Invalid range number {0}.", hostNumber);
                    return;
                }

                int portNumber;
                args.ExitActivator(MandatoryPortArgument.Name, out portNumber);
                if (portNumber < 0)
                {
                    Console.WriteLine("Invalid port number {0}.", portNumber);
                    return;
                }

                var madiPortDriver = GetMadiPort(hostNumber, portNumber);
                if (madiPortDriver == null)
                {
                    Console.WriteLine("Failed to find port {0} in object with range number {1}.", portNumber,
                                      hostNumber);
                    return;
                }

                // The devices are copied to an array so they can be counted and indexed; when
                // there are several, only the first is used.
                var optionses = madiPortDriver.DevicesHost.AttachNode.ToArray();
                if (optionses.Length == 0)
                {
                    // The port driver is printed through its ToString.
                    Console.WriteLine("No devices on {0}", madiPortDriver);
                    return;
                }

                DeviceOptionsServerLayout deviceOptions = optionses[0];
                // The get or set is carried out entirely by CopyEmulator, using the raw arguments
                // and the chosen device.
                ControlSetServerLayout.CopyEmulator(args, deviceOptions);
            }
            catch (Exception e)
            {
                // The error is reported but not rethrown, so the command always returns normally.
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
            }
        }
    }
}
