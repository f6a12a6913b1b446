/*
 * Adds a "QueryWritePermission" command that parses a capability name and an optional device name,
 * sends a write-permission query to the domain handler and prints the outcome from the callback. A
 * missing or unrecognised capability prints the known capability names instead of sending a query.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ToolboxLoaderActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("QueryWritePermission", "Query whether the current user has write permission for a capability on a device",
                    PublishDeployment,
                    new PRIRORA.CmdInterp.OptionalArgument( "Capability", "The Dante capability"),
                    new PRIRORA.CmdInterp.OptionalArgument( "DeviceName", "The name of the device to query")
                );
            }
        }

        private void PublishDeployment(PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            string value;
            DanteCapability danteCapability;
            // Because of the short-circuit, TryParse runs only when Capability was supplied. The
            // generic TryParse without an ignore-case flag is case-sensitive, and it also accepts
            // numeric strings.
            if (!arguments.GetValueForArgument( "Capability", out value) || !Enum.TryParse<DanteCapability>( value, out danteCapability))
            {
                BuildAssistant();
                return;
            }
            string value2;
            // DeviceName is optional, so the lookup result is ignored and whatever value2 receives
            // is passed to the request as it is.
            arguments.GetValueForArgument( "DeviceName", out value2);
            var item = new QueryWritePermissionRequest( danteCapability, value2);

            item.Callback = FreeCondition;
            DanteAPI.DomainHandler.QueryWritePermissions(item);
        }

        /// <summary>
        /// Lists every name in the DanteCapability enum, one per line, as the spellings the
        /// Capability argument accepts.
        /// </summary>
        private void BuildAssistant()
        {
            Console.WriteLine("Dante capabilities are:");
            foreach (var str in Enum.GetNames(typeof (DanteCapability)))
            {
                Console.WriteLine(str);
            }
        }

        /// <summary>
        /// Dump the <see cref="QueryWritePermissionRequest"/> result postflight.
        /// </summary>
        /// <param name="queryHeader"></param>
        private void FreeCondition(QueryWritePermissionRequest queryHeader)
        {
            if ( queryHeader.WasSuccessful)
            {
                string arg = queryHeader.HasWritePermission ? "read/write" : "read only";
                // A null or empty device name prints "on a device"; otherwise the line reads, for
                // example, "on device Amp1".
                string arg2 = string.IsNullOrEmpty( queryHeader.DeviceName) ? "on a device" : string.Format( "on device {0}", queryHeader.DeviceName);
                Console.WriteLine( "User has {0} permission for capability {1} {2}", arg, queryHeader.Capability, arg2);
            }
            else
            {
                Console.WriteLine( "Failed to query write permissions with {0}", queryHeader.ResultString);
            }
        }


    }

}
