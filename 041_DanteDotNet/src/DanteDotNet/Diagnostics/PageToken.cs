/*
 * Implements the PING command, which resolves a device and sends it a PingRequest. The request's
 * callback prints either a reply or the request's error string. A small helper object holds the
 * device, so the callback, which receives only the request, can still name the device in its
 * output.
 */
using System;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapsulates sending a 'ping request' to a Dante device.
    internal sealed class PageToken : Command
    {
        #region Private instance methods

        private void AttachFile(UserArgumentValues outputCollection)
        {
            ReferenceType referenceLoader = new ReferenceType();

            referenceLoader.outputCollection =GetExistingDeviceFromArg(outputCollection);

            if (referenceLoader.outputCollection == null)
                return;

            // The callback is a method on the helper instance, which binds this particular device
            // into the reply handling.
            PingRequest pingRequest = new PingRequest { Callback = referenceLoader.PublishLine };

            referenceLoader.outputCollection.Ping(pingRequest);
        }

        private sealed class ReferenceType
        {
            public RoutingDevice outputCollection;

            internal void PublishLine(PingRequest outputCollection)
            {
                if (outputCollection.WasSuccessful)
                {
                    // ProvisionalName is used in both messages, where other commands here print
                    // the device itself or Names.Name.
                    Console.WriteLine("Ping reply from " + this.outputCollection.Names.ProvisionalName);
                    return;
                }

                Console.WriteLine("Ping to " + this.outputCollection.Names.ProvisionalName + " failed with " + outputCollection.ErrorString);
            }
        }

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("PING", "Ping a Dante routing device", AttachFile, CommonDiagnostics.MandatoryDeviceNameArg);

        #endregion
    }
}
