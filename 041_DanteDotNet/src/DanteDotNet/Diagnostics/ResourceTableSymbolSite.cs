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

            // A missing or non-numeric port aborts the command without sending anything.
            if (!args.GetUInt32ValueForArgument("Port", out uint port))
            {
                return;
            }

            // The port is truncated to 16 bits, so values above 65535 wrap; for example 65537
            // becomes port 1.
            DanteAPI.DomainHandler.RequestSetManualDdm(new SetManualDdmRequest(hostname, (ushort)port)
            {
                Callback = (request) => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
            });
        }
    }
}
