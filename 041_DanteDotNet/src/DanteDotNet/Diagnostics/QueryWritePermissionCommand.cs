/*
 * Asks the domain handler whether the current user may write a given capability, optionally on a
 * named device, and prints the answer when the request's callback runs. A missing or unrecognised
 * capability instead prints the list of valid DanteCapability names, so the command also serves as
 * its own help.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.Domains;

    using SolteRen;
    using SolteRen.Domains;
    using PRIRORA.DanteDotNet.Domains;

    internal sealed class QueryWritePermissionCommand : Command
    {
        public QueryWritePermissionCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new( keywords: "QueryWritePermission",
                            description: "Query whether the current user has write permission for a capability on a device",
                            cmdDelegate: RunCommand,
                            new OptionalArgument("Capability", "The Dante capability"),
                            new OptionalArgument("DeviceName", "The name of the device to query"));
            }
        }

        private void RunCommand(UserArgumentValues args)
        {
            // Enum.TryParse here is case-sensitive and also accepts numeric strings. So "5" parses
            // even when no member has that value, while a name in the wrong case falls to the
            // listing.
            if(!args.GetValueForArgument("Capability", out string capabilityString) ||
                !Enum.TryParse(capabilityString, out DanteCapability capability))
            {
                // Write out the valid capability values
                PrintCapabilities();
                return;
            }

            // The return value is ignored, so with no DeviceName the request is built with
            // whatever the out parameter holds. The callback treats a null or empty name as no
            // specific device.
            args.GetValueForArgument("DeviceName", out string deviceName);

            DomainHandler domainHandler = DanteAPI.DomainHandler;

            QueryWritePermissionRequest request = new(capability, deviceName);
            request.Callback = OnQueryWritePermissionCompleted;
            domainHandler.QueryWritePermissions(request);
        }

        private void PrintCapabilities()
        {
            Console.WriteLine("Dante capabilities are:");
            foreach(string capability in Enum.GetNames(typeof(DanteCapability)))
            {
                Console.WriteLine(capability);
            }
        }

        private void OnQueryWritePermissionCompleted(QueryWritePermissionRequest request)
        {
            if(request.WasSuccessful)
            {
                string readWritePerm = request.HasWritePermission ? "read/write" : "read only";
                // A successful query with DeviceName Stage1 prints "... on device Stage1", and one
                // without a name prints "... on a device".
                string onDeviceString = String.IsNullOrEmpty(request.DeviceName) ?
                    "on a device" :
                    String.Format("on device {0}", request.DeviceName);

                Console.WriteLine("User has {0} permission for capability {1} {2}",
                    readWritePerm,
                    request.Capability,
                    onDeviceString);
            }
            else
            {
                Console.WriteLine("Failed to query write permissions with {0}", request.ResultString);
            }
        }
    }
}
