/*
 * Computes, once, the permission flags a client has for acting on a target address. The
 * constructor resolves the target's redirected domain, loads the routes involving that domain,
 * then runs Evaluate and stores its flags in Result and the permission it chose in Permission.
 * Evaluate narrows the permissions targeting the target's domains down to those applying to the
 * client, takes the first by domain order, and combines flags according to its owner level and
 * priority and to which existing routes manager or subordinate permissions cover. Disposing clears
 * the chosen permission and the routes.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public sealed class PermissionCheck : StubInfoServerLayout
    {
        private readonly PermissionsManager permissionsManager;
        private Address clientAddress;
        private Address targetAddress;
        private Permission permission;
        private Route[] routesInvolvingTarget;
        private CommandSetServerLayout result;

        internal PermissionCheck(VectorProviderServerLayout routeTable, NetManager netManager, Address client, Address target)
        {
            permissionsManager = netManager.Permissions;
            ClientAddress = client;
            TargetAddress = target;

            // Routes are looked up for the redirected domain rather than the raw target, while
            // permissions below are matched against the raw TargetAddress.
            var domain = netManager.Domains.Redirector.GetRedirectedDomain(target);
            RoutesInvolvingTarget = routeTable.ResolveImage(domain.Address).ToArray();
            // Evaluate must run last because it reads ClientAddress, TargetAddress and
            // RoutesInvolvingTarget, which are assigned above.
            Result = Evaluate();
        }

        public Address ClientAddress
        {
            get { return clientAddress; }
            private set { clientAddress = value; }
        }

        public Address TargetAddress
        {
            get { return targetAddress; }
            private set { targetAddress = value; }
        }

        public Permission Permission
        {
            get { return permission; }
            private set { permission = value; }
        }

        public Route[] RoutesInvolvingTarget
        {
            get { return routesInvolvingTarget; }
            private set { routesInvolvingTarget = value; }
        }

        public CommandSetServerLayout Result
        {
            get { return result; }
            private set { result = value; }
        }

        private CommandSetServerLayout Evaluate()
        {
            var permissions = permissionsManager.Permissions.TargetingDomainsWithin(TargetAddress).ToArray();

            // With no permission on the target at all, the client gets a default Manager/Low
            // permission and the plain syncObjectCache flags.
            if (permissions.Length == 0)
            {
                Permission = CreateDefaultPermission();
                return CommandSetServerLayout.syncObjectCache;
            }

            var senderMatchingPermission = ProjectResolverServerLayout.ExitActivator(permissions, ClientAddress);
            // If the client-matching flags already contain every wrapperDisposed bit, they are
            // returned as they are, and Permission is left unassigned on this path.
            if (PermissionFlagsExtensions.HasFlags(senderMatchingPermission, CommandSetServerLayout.wrapperDisposed))
            {
                return senderMatchingPermission;
            }

            // Permissions exist for the target but none apply to this client, which is handled
            // like having none: default permission, base flags.
            var senderLevelPermission = permissions.ApplyingTo(ClientAddress).ToArray();

            if (senderLevelPermission.Length == 0)
            {
                Permission = CreateDefaultPermission();
                return CommandSetServerLayout.syncObjectCache;
            }

            // OrderByDomain decides which of several client permissions wins; only the first is
            // used from here on.
            Permission = senderLevelPermission.OrderByDomain().First();

            // Without routes through the target there is nothing to compete with, so the client
            // gets the base flags with no extra bits.
            if (RoutesInvolvingTarget.Length == 0)
                return CommandSetServerLayout.syncObjectCache;

            // Extra bits are ORed onto the base flags, so every result from the switch still
            // includes syncObjectCache.
            var senderPermission = CommandSetServerLayout.syncObjectCache;

            var managerPermission = permissions.WithOwnerLevel(OwnerLevel.Manager).ToArray();

            var routingTargetRoutes = ProjectResolverServerLayout.DisableWindow(RoutesInvolvingTarget, managerPermission).ToArray();

            var tag = permissions.WithOwnerLevel(OwnerLevel.Subordinate).ToArray();
            // Subordinate callers gain activeManager and filterInitialized when low-priority
            // subordinate permissions cover a route, and firstName when manager permissions cover
            // a route. Managers gain filterInitialized when any subordinate permission covers a
            // route; with manager-covered routes, VeryLow gains activeManager and firstName only
            // if low-priority manager permissions cover them, Low always gains firstName, and
            // other priorities gain nothing more.
            switch (Permission.OwnerLevel)
            {
                case OwnerLevel.Subordinate:
                    if (ProjectResolverServerLayout.DisableWindow(RoutesInvolvingTarget, tag.WithPriority(Priority.Low)).Any())
                        senderPermission |= CommandSetServerLayout.activeManager | CommandSetServerLayout.filterInitialized;

                    if (managerPermission.Length > 0 && routingTargetRoutes.Length > 0)
                        senderPermission |= CommandSetServerLayout.firstName;
                    break;
                case OwnerLevel.Manager:
                    if (ProjectResolverServerLayout.DisableWindow(RoutesInvolvingTarget, tag).Any())
                        senderPermission |= CommandSetServerLayout.filterInitialized;

                    if (managerPermission.Length > 0 && routingTargetRoutes.Length > 0)
                    {
                        switch (Permission.Priority)
                        {
                            case Priority.VeryLow:
                                if (ProjectResolverServerLayout.DisableWindow(routingTargetRoutes, managerPermission.WithPriority(Priority.Low)).Any())
                                    senderPermission |= CommandSetServerLayout.activeManager | CommandSetServerLayout.firstName;
                                break;
                            case Priority.Low:
                                senderPermission |= CommandSetServerLayout.firstName;
                                break;
                        }
                    }
                    break;
                // Any other owner level returns nextPropStore alone, without the base flags.
                default:
                    return CommandSetServerLayout.nextPropStore;
            }

            return senderPermission;
        }

        private Permission CreateDefaultPermission()
        {
            // The default permission is built from this check's own client and target, so it
            // appears as a permission between exactly these two addresses.
            return new Permission(ClientAddress, TargetAddress, OwnerLevel.Manager, Priority.Low, ControlLevel.Low);
        }

        protected override void ConnectProject(bool disposing)
        {
            // The finally block makes sure base cleanup runs even if clearing the fields throws;
            // the fields are cleared only when disposing is true.
            try
            {
                if (disposing)
                {
                    Permission = null;
                    RoutesInvolvingTarget = null;
                }
            }
            finally
            {
                base.ConnectProject(disposing);
            }
        }
    }
}
