/*
 * Implements PING. It resolves the named device, sends a ping request, and prints the reply from
 * the request's callback once it completes.
 */
using System;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class VectorEventArgs : Command
    {
        public VectorEventArgs()
        {
            
        }

        public override Cmd Cmd
        {
            get { return new Cmd("PING", "Ping a Dante routing device", EditTeltanex, CommonDiagnostics.MandatoryDeviceNameArg); }
        }

        private void EditTeltanex(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);
            if (device == null)
                return;

            PingRequest request = new PingRequest();
            // The lambda captures device so that the callback, which receives only the finished
            // request, can name the device in its output.
            request.Callback = completed => OnPingComplete(device, completed);
            device.Ping(request);
        }

        private static void OnPingComplete(RoutingDevice device, PingRequest request)
        {
            Console.WriteLine("Ping reply from " + device.Names.ActualName + ": " + request.ErrorString);
        }
    }
}
