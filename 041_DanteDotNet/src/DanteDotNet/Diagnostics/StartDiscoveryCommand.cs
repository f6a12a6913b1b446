/*
 * Asks the domain handler to start automatic discovery of the Domain Manager and prints whether
 * the request succeeded when its callback runs.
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

    internal sealed class StartDiscoveryCommand : Command
    {
        public StartDiscoveryCommand()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new(keywords: "STArtDiscovery",
                    description: "Start automatic discovery of DDM",
                    cmdDelegate: RunCommand);
            }
        }

        private void RunCommand()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;

            // A plain DomainHandlerRequest is used because starting discovery takes no parameters.
            // The result comes back only through the callback.
            DomainHandlerRequest request = new();
            request.Callback = (r) => Console.WriteLine("Request ({0}) {1}", r, r.WasSuccessful ? "succeeded" : "failed");
            domainHandler.RequestStartDiscovery(request);
        }
    }
}
