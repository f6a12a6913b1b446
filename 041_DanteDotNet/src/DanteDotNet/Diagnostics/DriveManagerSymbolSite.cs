/*
 * Provides a domain command that asks the domain handler whether the current user may write a
 * given Dante capability, optionally on a named device. QueryWritePermission parses the capability
 * name into the DanteCapability enum and builds a QueryWritePermissionRequest, which it hands to
 * the domain handler. OnQueryWritePermissionCompleted prints the outcome when the request's
 * callback fires. A missing or unrecognized capability prints the valid names instead of sending a
 * request.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class DriveManagerSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public DriveManagerSymbolSite()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("QueryWritePermission", "Query whether the current user has write permission for a capability on a device", QueryWritePermission, new OptionalArgument("Capability", "The Dante capability"), new OptionalArgument("DeviceName", "The name of the device to query"));
            }
        }

        void QueryWritePermission(UserArgumentValues args)
        {
            // A missing argument and a name that Enum.TryParse rejects both end here. This
            // TryParse overload is case-sensitive. It also accepts numeric text, so a number such
            // as "3" parses even when no member has that value.
            if (!args.GetValueForArgument("Capability", out string capabilityString) || !Enum.TryParse(capabilityString, out DanteCapability capability))
            {
                PrintCapabilities();
                return;
            }

            args.GetValueForArgument("DeviceName", out string deviceName);

            QueryWritePermissionRequest request = new QueryWritePermissionRequest(capability, deviceName)
            {
                Callback = OnQueryWritePermissionCompleted
            };

            DanteAPI.DomainHandler.QueryWritePermissions(request);
        }

        private void PrintCapabilities()
        {
            Console.WriteLine("Dante capabilities are:");
            foreach (string capability in Enum.GetNames(typeof(DanteCapability)))
            {
                Console.WriteLine(capability);
            }
        }

        private void OnQueryWritePermissionCompleted(QueryWritePermissionRequest request)
        {
            if (request.WasSuccessful)
            {
                string permissionString = request.HasWritePermission ? "read/write" : "read only";
                // A null or empty device name on the completed request gives the generic "on a
                // device" wording.
                string deviceString = (string.IsNullOrEmpty(request.DeviceName) ? "on a device" : $"on device {request.DeviceName}");
                Console.WriteLine("User has {0} permission for capability {1} {2}", permissionString, request.Capability, deviceString);
            }
            else
            {
                Console.WriteLine("Failed to query write permissions with {0}", request.ResultString);
            }
        }
    }
}
