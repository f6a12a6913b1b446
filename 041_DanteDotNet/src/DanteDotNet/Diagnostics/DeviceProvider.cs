/*
 * Provides a console command that sends a GetAddressRequest to DanteAPI.DomainHandler. The
 * request's callback prints the Domain Manager's host name or IP address and its port.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using SolteRen.Domains;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.Domains;
    using PRIRORA.DanteDotNet.Domains;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class DeviceProvider : Command
    {
        public DeviceProvider() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "GetAddress",
                    "Show the address of the connected Domain Manager",
                    this.ShowAddress);
            }
        }

        private void ShowAddress()
        {
            DomainHandler domainHandler = DanteAPI.DomainHandler;

            var request = new GetAddressRequest()
            {
                Callback = response => Console.WriteLine(
                    "Address is {0}:{1:D4}",
                    response.HostnameOrIpAddress,
                    response.Port),
            };
            domainHandler.RequestGetAddress(request);
        }
    }
}
