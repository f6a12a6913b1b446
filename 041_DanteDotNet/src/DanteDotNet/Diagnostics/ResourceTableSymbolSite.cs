using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ResourceTableSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public ResourceTableSymbolSite()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SetManualDdm", "Manually configures a Domain Manager connection, bypassing discovery.", SetManualDdm, new MandatoryArgument("HostnameOrIpAddress", "Hostname or IP address to connect to"), new MandatoryArgument("Port", "Port to connect to"));
            }
        }

        /// <summary>
        /// Points the domain handler at a fixed domain manager host and port instead of relying on
        /// discovery.
        /// </summary>
        void SetManualDdm(UserArgumentValues args)
        {
            if (!args.GetValueForArgument("HostnameOrIpAddress", out string hostname))
            {
                return;
            }

            // A missing, non-numeric or out-of-range port aborts the command without sending anything.
            if (!args.GetUInt32ValueForArgument("Port", out uint port) || port > ushort.MaxValue)
            {
                return;
            }

            // The port is known to fit in 16 bits here, so the conversion keeps its value.
            DanteAPI.DomainHandler.RequestSetManualDdm(new SetManualDdmRequest(hostname, (ushort)port)
            {
                Callback = (request) => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
            });
        }
    }
}
