/*
 * Registers QueryWritePermission, which asks the domain handler whether the current user may write
 * a given Dante capability, optionally on a named device, and prints the answer from the callback.
 * A missing or unrecognised capability makes it list the valid capability names instead of sending
 * a request.
 */
using System;
using SolteRen;
using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class LineContextDirectoryManager : Command
    {
        #region Construction
		
        public LineContextDirectoryManager()
        {
        }

        #endregion


        #region Command Implementation

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("QueryWritePermission", "Query whether the current user has write permission for a capability on a device",
                    QueryWritePermission, new OptionalArgument("Capability", "The Dante capability"),
                    new OptionalArgument("DeviceName", "The name of the device to query"));
            }
        }

        private void QueryWritePermission(UserArgumentValues args)
        {
            string capabilityText;
            
            DanteCapability capability;
            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so a number
            // is taken as a capability even if no enum member has that value.
            if (!args.GetValueForArgument("Capability", out capabilityText) ||
                !Enum.TryParse(capabilityText, out capability))
            {
                //if the capability is not available then first print the list of options
                PrintCapabilities();
                return;
            }

            
            string deviceName;
            // The return value is ignored because the device name is optional.
            args.GetValueForArgument("DeviceName", out deviceName);
            var queryRequest = new QueryWritePermissionRequest(capability, deviceName);
            queryRequest.Callback = OnQueryWritePermissionCompleted;
            var request = queryRequest;
            DanteAPI.DomainHandler.QueryWritePermissions(request);
        }

        //print out the list of dantecapabilities to the console
        private void PrintCapabilities()
        {
            Console.WriteLine("Dante capabilities are:");
            // The names come straight from the enum, so this list is exactly the set of names
            // TryParse accepts.
            foreach (var name in Enum.GetNames(typeof(DanteCapability)))
            {
                Console.WriteLine(name);
            }
        }

        private void OnQueryWritePermissionCompleted(QueryWritePermissionRequest request)
        {
            if (request.WasSuccessful)
            {
                var permissionLevel = request.HasWritePermission ? "read/write" : "read only";
                // An empty or missing device name in the reply gives the generic phrase "on a
                // device".
                var target = string.IsNullOrEmpty(request.DeviceName)
                    ? "on a device"
                    : string.Format("on device {0}", request.DeviceName);
                Console.WriteLine("User has {0} permission for capability {1} {2}", permissionLevel, request.Capability, target);
            }
            else
            {
                // On failure, only the handler's result string is shown.
                Console.WriteLine("Failed to query write permissions with {0}", request.ResultString);
            }
        }

        #endregion
    }
}
