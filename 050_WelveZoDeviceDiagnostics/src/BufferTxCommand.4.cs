/*
 * Registers a console command that starts or stops TX buffering on the device whose name exactly
 * equals the given argument. Both arguments are mandatory. Execute reads them and resolves the
 * name through the registry with an ordinal, case-sensitive comparison. It then calls
 * StartBuffering or StopBuffering on each match's TxBuffer, passing the command itself as the
 * caller, and reports for each device whether the call succeeded.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;
using CmdInterp = PRIRORA.CmdInterp;

namespace WelveZo.Device.Diagnostics
{
    [ Export ( typeof ( Command ) ) ]
    internal sealed class BufferTxCommand : Command
    {
        private const string DeviceArgument = "device";
        private const string StateArgument = "state";


        public BufferTxCommand()
        {
        }


        public override CmdInterp.CmdBase BuildCmd
        {
            get
            {
                return new CmdInterp.Cmd ( "BUFFERTX" ,
                                           "Configures TX buffering on PRIRORA ConMon devices." ,
                                           Execute ,
                                           new CmdInterp.MandatoryArgument ( DeviceArgument , "Exact name (case-sensitive) of the device to configure." ) ,
                                           new CmdInterp.MandatoryArgument ( StateArgument ,
                                                                             "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted." ) );
            }
        }


        private void Execute ( CmdInterp.UserArgumentValues arguments )
        {
            DeviceNameFilter filter = new DeviceNameFilter ();

            // The name is written straight into the filter's field so that Matches can read it
            // during the registry query; a missing value ends the command silently.
            if ( ! arguments.GetValueForArgument ( DeviceArgument , out filter.deviceName ) )
            {
                return;
            }

            if ( ! arguments.GetBoolValueForArgument ( StateArgument , out bool state ) )
            {
                return;
            }

            // ToArray runs the query once, so the emptiness check and the loop below see the same
            // set of devices.
            RenraTroDevice [] targets = DeviceRegistry.PublicInstance.AllDevices.Where ( filter.Matches ).ToArray ();

            if ( targets.Length == 0 )
            {
                Console.WriteLine ( "Failed to resolve \"{0}\" to a device." , filter.deviceName );
                return;
            }

            foreach ( RenraTroDevice device in targets )
            {
                IBuffersTxComponentStates tx = device.TxBuffer;
                // The returned flag is only printed, so a failure on one device does not stop the
                // loop over the others.
                bool success = state ? tx.StartBuffering ( this ) : tx.StopBuffering ( this );

                Console.WriteLine ( "{0} set TX buffering state to {1} for {2}." , success ? "Successfully " : "Failed to " , state , device );
            }
        }


        private sealed class DeviceNameFilter
        {
            public string deviceName;

            public DeviceNameFilter()
            {
            }


            internal bool Matches ( RenraTroDevice device )
            {
                // string.Equals compares ordinally and case-sensitively, so "Pump1" does not match
                // "pump1"; more than one device can match only if registry names repeat.
                return string.Equals ( device.Name , this.deviceName );
            }
        }
    }
}
