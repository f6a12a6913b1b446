/*
 * Provides a console command that makes a domain current by name. SetCurrentDomain sends a
 * SetCurrentDomainRequest to DanteAPI.DomainHandler, and the request's callback prints the
 * outcome.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using SolteRen.Domains;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.Domains;
    using PRIRORA.DanteDotNet.Domains;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class MenuItemCollection : Command
    {
        public MenuItemCollection() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "SetCurrentDomain",
                    "Sets the current domain",
                    this.SetCurrentDomain,
                    new MandatoryArgument("Name", "Name of the domain to make current"));
            }
        }

        private void SetCurrentDomain(UserArgumentValues arguments)
        {
            // The name is mandatory; if it cannot be read, nothing is sent.
            if (!arguments.GetValueForArgument("Name", out string name))
            {
                return;
            }

            // A name that IsAdHocDomainName accepts is not sent as text. Its request is built from
            // the fixed DanteDomainUuid.AdHoc value, while every other name goes to the
            // constructor overload that takes the name.
            if (name.IsAdHocDomainName())
            {
                DomainHandler domainHandler = DanteAPI.DomainHandler;

                var request = new SetCurrentDomainRequest(DanteDomainUuid.AdHoc)
                {
                    Callback = response => Console.WriteLine(
                    "Request ({0}) {1}",
                    response,
                    response.WasSuccessful ? "succeeded" : "failed"),
                };
                domainHandler.RequestSetCurrentDomain(request);
            }
            else
            {
                // The two branches differ only in the constructor argument, so the callback output
                // and the handler call are the same whichever branch runs.
                DomainHandler domainHandler = DanteAPI.DomainHandler;

                var request = new SetCurrentDomainRequest(name)
                {
                    Callback = response => Console.WriteLine(
                    "Request ({0}) {1}",
                    response,
                    response.WasSuccessful ? "succeeded" : "failed"),
                };
                domainHandler.RequestSetCurrentDomain(request);
            }
        }
    }
}
