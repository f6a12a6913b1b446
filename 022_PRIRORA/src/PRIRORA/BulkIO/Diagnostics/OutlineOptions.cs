/*
 * Console command CLEAR removes devices from MADI ports: one port, every primary port of one
 * range, or every primary port of every range. The handler checks the "all" switch first, then
 * needs a host (range) number, and uses a port number when one is given. Each path calls the
 * device manager's ClearDevice with the port's global index, 0 and removal policy None. Exceptions
 * are caught and printed instead of propagated.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.BulkIO.Diagnostics
{
    [Export(typeof(CommandBase))]
    sealed class OutlineOptions : CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor()]
        OutlineOptions()
        {
            this.cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", new CmdArgsDelegate(this.HandleCommand), new Argument[]
            {
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument
            });
        }

        public override Cmd Cmd
        {
            get
            {
                return cmd;
            }
        }

        void HandleCommand(UserArgumentValues values)
        {
            try
            {
                // With "all" present, the host and port arguments are not read.
                if (values.ArgumentIsPresent("all"))
                {
                    this.ClearAll();
                }
                else
                {
                    int rangeNumber;
                    if (!values.GetInt32ValueForArgument(OptionalHostArgument.Name, out rangeNumber))
                    {
                        Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    }
                    else
                    {
                        int portNumber;
                        // No port number means the whole range is cleared.
                        if (values.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
                        {
                            this.ClearDevice(rangeNumber, portNumber);
                        }
                        else
                        {
                            this.ClearRange(rangeNumber);
                        }
                    }
                }
            }
            catch (Exception arg)
            {
                Console.WriteLine("Encountered an error clearing devices: {0}", arg.Message);
            }
        }

        void ClearRange(int rangeNumber)
        {
            MadiPortRangeDriver madiPortRange = this.GetMadiPortRange(rangeNumber);
            if (madiPortRange != null)
            {
                // ClearDevice runs inside the where clause, so clearing happens during enumeration
                // and only ports that failed are printed.
                foreach (PrimaryMadiPortDriver primaryMadiPortDriver in from port in madiPortRange.PrimaryMadiPortDrivers
                                                                        where !this.DeviceManager.ClearDevice(port.GlobalIndex, 0, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.None)
                                                                        select port)
                {
                    // IndexOnHost is printed as it stands, without the one-based shift used in
                    // labels elsewhere.
                    Console.WriteLine("Failed to clear port {0} of range", primaryMadiPortDriver.IndexOnHost);
                }
            }
        }

        void ClearDevice(int rangeNumber, int channel)
        {
            MainDspCorePrimaryMadiPortDriver madiPort = this.GetMadiPort(rangeNumber, channel);
            if (madiPort != null)
            {
                // The label is built from the user's numbers, as range.port.
                string arg = string.Format("{0}.{1}", rangeNumber, channel);
                Console.WriteLine(this.DeviceManager.ClearDevice(madiPort.GlobalIndex, 0, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.None) ? "Cleared device on {0}." : "Failed to device on {0}.", arg);
            }
        }

        void ClearAll()
        {
            // SelectMany flattens every range's primary ports into one sequence. ClearDevice
            // results are discarded, so ClearAll reports no failures.
            foreach (PrimaryMadiPortDriver primaryMadiPortDriver in this.DeviceManager.MadiPortRangeDrivers.SelectMany((MadiPortRangeDriver range) => range.PrimaryMadiPortDrivers))
            {
                this.DeviceManager.ClearDevice(primaryMadiPortDriver.GlobalIndex, 0, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.None);
            }
        }
    }
}
