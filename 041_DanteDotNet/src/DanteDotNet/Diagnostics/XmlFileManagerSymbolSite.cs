/*
 * Provides a domain command that makes a named domain current by sending a SetCurrentDomainRequest
 * to DanteAPI.DomainHandler. A name that IsAdHocDomainName accepts is sent as the
 * DanteDomainUuid.AdHoc identifier instead of as text, and any other name is sent as given. Both
 * paths print the request and its success from the callback.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class XmlFileManagerSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public XmlFileManagerSymbolSite()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SetCurrentDomain", "Sets the current domain", SetCurrentDomain, new MandatoryArgument("Name", "Name of the domain to make current"));
            }
        }

        void SetCurrentDomain(UserArgumentValues args)
        {
            // Without a Name value, the command returns silently and sends no request.
            if (!args.GetValueForArgument("Name", out string nameString))
            {
                return;
            }

            // The ad hoc check comes first, so a name it accepts is never sent as a plain name
            // string.
            if (nameString.IsAdHocDomainName())
            {
                DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(DanteDomainUuid.AdHoc)
                {
                    Callback = (request) => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
                });
            }
            else
            {
                DanteAPI.DomainHandler.RequestSetCurrentDomain(new SetCurrentDomainRequest(nameString)
                {
                    Callback = (request) => Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
                });
            }
        }
    }
}
