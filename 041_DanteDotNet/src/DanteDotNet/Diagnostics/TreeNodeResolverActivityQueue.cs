/*
 * Adds a "SetCurrentDomain" command that takes a mandatory domain name and asks the domain handler
 * to make that domain current, printing success or failure from the callback. A name recognised as
 * the ad-hoc domain is sent as the ad-hoc UUID rather than as a name.
 */
using System;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class TreeNodeResolverActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                return new PRIRORA.CmdInterp.Cmd("SetCurrentDomain", "Sets the current domain",
                    PublishDeployment,
                    new PRIRORA.CmdInterp.MandatoryArgument( "Name", "Name of the domain to make current")
                );
            }
        }

        private void PublishDeployment(PRIRORA.CmdInterp.UserArgumentValues arguments)
        {
            string value;
            // A missing Name argument ends the method silently, and no request is sent.
            if ( !arguments.GetValueForArgument( "Name", out value))
            {
                return;
            }
            // The ad-hoc check comes first because that domain is requested by
            // DanteDomainUuid.AdHoc instead of by its name. The return stops the name-based
            // request below from being sent as well.
            if ( AdHocDomainExtensions.IsAdHocDomainName( value))
            {
                DomainHandler domainHandler = DanteAPI.DomainHandler;
                SetCurrentDomainRequest iProxy = new SetCurrentDomainRequest( DanteDomainUuid.AdHoc);
                iProxy.Callback = request =>
                    Console.WriteLine( "Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
                domainHandler.RequestSetCurrentDomain( iProxy);
                return;
            }
            DomainHandler domainHandler2 = DanteAPI.DomainHandler;
            SetCurrentDomainRequest iProxy2 = new SetCurrentDomainRequest( value);
            iProxy2.Callback = request =>
                Console.WriteLine( "Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed");
            domainHandler2.RequestSetCurrentDomain( iProxy2);
        }
    }
}
