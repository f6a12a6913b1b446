/*
 * Checks whether an address may act as a routing source for this checker's client. An unknown
 * domain fails straight away with UnknownSource. An offline domain is only traced as a warning.
 * The address then passes only if the permission check between the client and the address grants
 * every syncObjectCache bit.
 */
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class SourceChecker : VectorLayoutServerLayout
    {
        public SourceChecker(TemplateListServerLayout engine, HostID hostId)
            : base(engine, hostId)
        {
        }

        protected override Result ExitFile(Address address)
        {
            var domain = SearchMenu.UncheckMethod.Domains.GetDomain(address);

            if (domain == null)
            {
                SearchMenu.nextPropStore.TraceEvent(TraceEventType.Information, 0, "'{0}' is unknown", address);
                return Result.UnknownSource;
            }

            // Being offline does not reject the source; the check goes on to permissions.
            if (domain.NetStatus != NetworkStatus.Online)
            {
                SearchMenu.nextPropStore.TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online", domain);
            }

            var pair = SearchMenu.DisableWindow.DisconnectAspect(new Address(ClientId), address);

            // Missing any single syncObjectCache bit is enough to reject, since HasFlags requires
            // all of them.
            if (!PermissionFlagsExtensions.HasFlags(pair.Result, CommandSetServerLayout.syncObjectCache))
            {
                return Result.InsufficientSourcePermission;
            }

            var routes = pair.RoutesInvolvingTarget;

            if (routes.Length > 0)
            {
                PermissionFlagsExtensions.HasFlags(pair.Result, CommandSetServerLayout.wrapperDisposed);
            }

            return Result.Ok;
        }
    }
}
