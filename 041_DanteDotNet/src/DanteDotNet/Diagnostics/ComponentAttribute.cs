/*
 * Provides a console command that asks the domain handler whether the current user may write a
 * given Dante capability, optionally on a named device. QueryWritePermission parses the arguments,
 * builds a QueryWritePermissionRequest and passes it to DanteAPI.DomainHandler. The answer is
 * printed by OnQueryWritePermissionResponse, which is set as the request's callback, not by
 * QueryWritePermission itself. When no valid capability is given, the command lists the capability
 * names and sends no request.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using SolteRen;
    using SolteRen.Domains;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.Domains;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class ComponentAttribute : Command
    {
        public ComponentAttribute() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "QueryWritePermission",
                    "Query whether the current user has write permission for a capability on a device",
                    this.QueryWritePermission,
                    new OptionalArgument("Capability", "The Dante capability"),
                    new OptionalArgument("DeviceName", "The name of the device to query"));
            }
        }

        private void QueryWritePermission(UserArgumentValues arguments)
        {
            // Enum.TryParse without an ignore-case flag is case-sensitive, so a capability typed
            // in the wrong case falls into this branch and only prints the list.
            if (!arguments.GetValueForArgument("Capability", out string capabilityString) ||
                !Enum.TryParse(capabilityString, out DanteCapability capability))
            {
                this.PrintCapabilities();
                return;
            }

            // The success flag is not checked because the device name is optional, and the request
            // is built with whatever value the out parameter received.
            arguments.GetValueForArgument("DeviceName", out string deviceName);

            var request = new QueryWritePermissionRequest(capability, deviceName)
            {
                Callback = this.OnQueryWritePermissionResponse,
            };

            DanteAPI.DomainHandler.QueryWritePermissions(request);
        }

        private void PrintCapabilities()
        {
            Console.WriteLine("Dante capabilities are:");
            foreach (var name in Enum.GetNames(typeof(DanteCapability)))
            {
                Console.WriteLine(name);
            }
        }

        private void OnQueryWritePermissionResponse(QueryWritePermissionRequest response)
        {
            if (response.WasSuccessful)
            {
                var permission = response.HasWritePermission ? "read/write" : "read only";
                // A null or empty device name in the response gives the generic phrase "on a
                // device" instead of a named device.
                var device = string.IsNullOrEmpty(response.DeviceName) ?
                    "on a device" :
                    $"on device {response.DeviceName}";
                Console.WriteLine(
                    "User has {0} permission for capability {1} {2}",
                    permission,
                    response.Capability,
                    device);
            }
            else
            {
                Console.WriteLine(
                    "Failed to query write permissions with {0}",
                    response.ErrorString);
            }
        }
    }
}
