/*
 * Defines console commands that drive the domain handler reached through DanteAPI.DomainHandler.
 * Each Execute builds a request object, attaches a callback and hands the request to the matching
 * Request method on the handler. Results are written to the console only from within the callback,
 * not by Execute itself. Disconnect and InitiateConnection report only success or failure, and
 * GetAddress prints host and port. DomainData and GetCurrentDomainInfo print domain records or,
 * when none arrive, the handler's state.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen.Domains;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class OptionsTypeSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {

        public OptionsTypeSymbolSite() { }

        /// <summary>
        /// The expression body makes a new Cmd each time the property is read, with the same name,
        /// help text and Execute delegate every time.
        /// </summary>
        public override Cmd Cmd => new Cmd(
            "Disconnect",
            "Terminate a connection to the domain manager",
            Execute
            );

        private void Execute()
        {
            DomainHandler handler = DanteAPI.DomainHandler;
            // The callback prints the completed request through its string form, followed by
            // succeeded or failed according to WasSuccessful.
            var request = new DomainHandlerRequest { Callback = completed => Console.WriteLine("Request ({0}) {1}", completed, completed.WasSuccessful ? "succeeded" : "failed") };
            handler.RequestDisconnect(request);
        }

    }

    internal sealed class PluginFactorySymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {

        public PluginFactorySymbolSite() { }

        public override Cmd Cmd => new Cmd(
            "DomainData",
            "Show domain data in domain handler",
            Execute
            );

        private void Execute()
        {
            DomainHandler handler = DanteAPI.DomainHandler;
            var request = new GetDomainDataRequest { Callback = OnDomainDataReceived };
            handler.RequestGetDomainData(request);
        }


        /// <summary>
        /// Runs as the request's callback. A null DomainData is reported as no answer, together
        /// with the handler's current State. A non-null but empty collection prints a count of 0
        /// and nothing else.
        /// </summary>
        private void OnDomainDataReceived(GetDomainDataRequest request)
        {
            var domainData = request.DomainData;
            if (domainData is not null)
            {
                Console.WriteLine("Domains: {0}", domainData.Count);
                foreach (var domainInfo in domainData)
                {
                    Console.WriteLine();
                    OutputDanteDomainInfoToConsole(domainInfo);
                }
            }
            else
            {
                Console.WriteLine("No domain data returned");
                Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
            }
        }
    }

    internal sealed class DialogStackSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {

        public DialogStackSymbolSite() { }

        public override Cmd Cmd => new Cmd(
            "GetAddress",
            "Show the address of the connected Domain Manager",
            Execute
            );

        private void Execute()
        {
            DomainHandler handler = DanteAPI.DomainHandler;
            // D4 pads the port to at least four digits, so port 80 prints as 0080 while 8751
            // prints unchanged.
            var request = new GetAddressRequest { Callback = completed => Console.WriteLine("Address is {0}:{1:D4}", completed.HostnameOrIpAddress, completed.Port) };
            handler.RequestGetAddress(request);
        }
    }

    internal sealed class PathOptionsSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {

        public PathOptionsSymbolSite() { }

        public override Cmd Cmd => new Cmd(
            "GetCurrentDomainInfo",
            "Gets info about the current domain",
            Execute
            );

        private void Execute()
        {
            DomainHandler handler = DanteAPI.DomainHandler;
            var request = new GetCurrentDomainInfoRequest { Callback = OnCurrentDomainInfoReceived };
            handler.RequestGetCurrentDomainInfo(request);
        }


        /// <summary>
        /// A null CurrentDomainInfo is reported together with the handler's State, in the same way
        /// as the DomainData command.
        /// </summary>
        private void OnCurrentDomainInfoReceived(GetCurrentDomainInfoRequest request)
        {
            if (request.CurrentDomainInfo is not null)
            {
                OutputDanteDomainInfoToConsole(request.CurrentDomainInfo);
            }
            else
            {
                Console.WriteLine("No domain info returned");
                Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
            }
        }
    }

    internal sealed class BookmarkEventArgsSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {

        public BookmarkEventArgsSymbolSite() { }

        public override Cmd Cmd => new Cmd(
            "InitiateConnection",
            "Initiate a connection to the domain manager",
            Execute,
            new MandatoryArgument("Username", "User name to connect with", System.Array.Empty<object>()),
            new MandatoryArgument("Password", "Password to connect with", System.Array.Empty<object>())
            );

        /// <summary>
        /// Both arguments are mandatory. If either value can't be read, the method returns without
        /// printing anything and no request is sent; otherwise the credentials go to the request
        /// constructor as given.
        /// </summary>
        private void Execute(UserArgumentValues values)
        {
            if (!values.GetValueForArgument("Username", out string userName)) return;
            if (!values.GetValueForArgument("Password", out string password)) return;
            DomainHandler handler = DanteAPI.DomainHandler;
            var request = new InitiateConnectionRequest(userName, password) { Callback = completed => Console.WriteLine("Request ({0}) {1}", completed, completed.WasSuccessful ? "succeeded" : "failed") };
            handler.RequestInitiateConnection(request);
        }
    }
}
