using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class PermissionsTests
    {
        private static readonly Address Console = new Address(new HostID(1));
        private static readonly Address Tablet = new Address(new HostID(2));
        private static readonly Address Stage = new Address(new HostID(3));
        private static readonly Address StageSlot = new Address(new HostID(3), 1, 1);

        [Fact]
        public void TheNarrowestPermissionGovernsAnAddress()
        {
            var permissions = new PermissionsManager(new DomainsManager());
            var wide = new Permission(Console, Stage, OwnerLevel.Owner, Priority.Default, ControlLevel.Limited);
            var narrow = new Permission(Console, StageSlot, OwnerLevel.Guest, Priority.Override, ControlLevel.Monitor);
            permissions.Register(wide);
            permissions.Register(narrow);

            Assert.Same(narrow, permissions.GetAuthenticatedAddress(StageSlot, Console).Permission);
            Assert.Same(wide, permissions.GetAuthenticatedAddress(new Address(new HostID(3), 2), Console).Permission);
            AuthenticatedAddress unlisted = permissions.GetAuthenticatedAddress(Stage, Tablet);
            Assert.Equal(new Permission(Tablet, Stage), unlisted.Permission);
            Assert.Equal(unlisted, unlisted.DeepClone());
        }

        [Fact]
        public void RegisteringForTheSameClientAndTargetAdjustsThePermission()
        {
            var permissions = new PermissionsManager(new DomainsManager());
            var adjusted = new List<Permission>();
            permissions.PermissionAdjusted += (s, e) => adjusted.Add(e.Item);
            var first = new Permission(Console, Stage);
            var second = new Permission(Console, Stage, OwnerLevel.Owner, Priority.Override, ControlLevel.Control);

            Assert.Equal(Result.Registered, permissions.Register(first));
            Assert.Equal(Result.Exists, permissions.Register(new Permission(Console, Stage)));
            Assert.Equal(Result.ExistsButAdjusted, permissions.Register(second));
            Assert.Equal(new[] { second }, permissions.Permissions);
            Assert.Equal(new[] { first, second }, adjusted);
            Assert.Equal(Result.Registered, permissions.Adjust(first));
            Assert.Equal(new[] { first }, permissions.Permissions);
            Assert.True(permissions.Deregister(first));
            Assert.Empty(permissions.Permissions);
        }

        [Fact]
        public void SelectionsFindWhoMayUseADomain()
        {
            var exclusive = new Permission(Console, Stage, OwnerLevel.Owner, Priority.Override, ControlLevel.Control);
            var guest = new Permission(Tablet, StageSlot, OwnerLevel.Guest, Priority.Default, ControlLevel.Limited);
            var all = new[] { exclusive, guest };

            Assert.Equal(all, all.TargetingDomainsWithin(StageSlot));
            Assert.Equal(new[] { guest }, all.ApplyingTo(Tablet));
            Assert.Equal(new[] { guest, exclusive }, all.OrderByDomain());
            Assert.Equal(new[] { exclusive }, all.WithOwnerLevel(OwnerLevel.Owner).WithPriority(Priority.Override));
            Assert.Equal(Exclusivity.SomeoneElse, all.CheckExclusivityOfDomain(Tablet));
            Assert.Equal(Exclusivity.Self, all.CheckExclusivityOfDomain(Console));
            Assert.Equal(Exclusivity.None, new[] { guest }.CheckExclusivityOfDomain(Console));
        }

        [Fact]
        public void OwnerOfAClientIsTheDomainHoldingAnOwnersPermissionOnIt()
        {
            var domains = new DomainsManager();
            var console = new Host(new HostID(1), "Console");
            domains.Register(console);
            var permissions = new PermissionsManager(domains);
            permissions.Register(new Permission(Console, Tablet));

            Assert.Same(console, permissions.GetOwnerOf(Tablet));
            Assert.Null(permissions.GetOwnerOf(Stage));
        }
    }
}
