using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Tagging;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class TaggingAndLabellingTests
    {
        [Fact]
        public void GlobalTagNamesAreUniqueAndKeepTheirOrder()
        {
            var registry = new GlobalTagsRegistry();
            GlobalTag drums = registry.RegisterTag("Drums", false);
            registry.RegisterTag("Band", true);
            registry.RegisterTag("Audience", false);

            Assert.Null(registry.RegisterTag("DRUMS", true));
            Assert.True(registry.ReorderTag("Audience", 0));
            Assert.False(registry.ReorderTag("Audience", 3));
            Assert.Equal(new[] { "Audience", "Drums", "Band" }, registry.AllTags.Select(tag => tag.Name));

            registry.SortTags(false, true);
            Assert.Equal(new[] { "Audience", "Drums", "Band" }, registry.AllTags.Select(tag => tag.Name));
            Assert.True(registry.ReorderTag("Drums", 0));
            registry.SortTags(false, true);
            Assert.Equal(new[] { "Audience", "Drums", "Band" }, registry.AllTags.Select(tag => tag.Name));

            Assert.True(registry.DeregisterTag("drums"));
            Assert.Null(registry.GetByUid(drums.Uid));
        }

        [Fact]
        public void EntitiesCarryGlobalTagsAsReferencesThatResolveAgain()
        {
            var registry = new GlobalTagsRegistry();
            GlobalTag band = registry.RegisterTag("Band", true);
            var host = new Host(new HostID(5), "Stage");

            Assert.True(host.SetOrAddTags(band, new Tag("local")));
            Assert.False(host.SetOrAddTags(new Tag("local")));
            Assert.True(host.SetOrAddTags(new Tag("LOCAL")));
            Assert.Equal(2, host.Tags.Length);
            Assert.True(host.HasTags(new[] { "nothing", "band" }));

            GlobalTagReference reference = host.ExtractAllGlobalTagReferences().Single();
            var travelled = new GlobalTagReference(new GlobalTag(band.Uid, null, false));
            registry.ResolveReferences(new[] { travelled });
            Assert.Equal("Band", travelled.Name);
            Assert.Equal(reference, travelled);

            Assert.True(host.RemoveTags("Band"));
            Assert.Equal(new[] { "LOCAL" }, host.Tags.Select(tag => tag.Name));
        }

        [Fact]
        public void DeregisteredGlobalTagLeavesTheDomainsOfTheNetwork()
        {
            NetManager net = NetManager.Instance;
            GlobalTag tag = net.GlobalTagsRegistry.RegisterTag("Gone-" + System.Guid.NewGuid(), false);
            Domain local = net.Domains.GetDomain(new Address(net.LocalId));
            local.SetOrAddTags(tag);

            net.GlobalTagsRegistry.DeregisterTag(tag.Name);

            Assert.DoesNotContain(local.Tags.OfType<GlobalTagReference>(), reference => reference.Uid == tag.Uid);
        }

        [Fact]
        public void LabelAssociationsAreOneAnAddress()
        {
            LabellingManager labels = LabellingManager.Instance;
            var address = new Address(new HostID(0xFEED), 1, 2);
            var told = new List<object>();
            labels.LabelAssociationRegistered += (s, e) => { if (e.LabelAssociation.Address == address) told.Add(e.LabelAssociation); };
            labels.LabelAssociationDeregistered += (s, e) => { if (e.Item == address) told.Add(e.Item); };

            Assert.False(labels.TryUpdateLabelAssociation(LabellingSystemId.Domain, new LabelAssociation(address, 3)));
            Assert.True(labels.TryRegisterLabelAssociation(LabellingSystemId.Domain, new LabelAssociation(address, 3)));
            Assert.False(labels.TryRegisterLabelAssociation(LabellingSystemId.Domain, new LabelAssociation(address, 4)));
            Assert.True(labels.TryUpdateLabelAssociation(LabellingSystemId.Domain, new LabelAssociation(address, 4)));
            labels.LabellingDatabase.TryGetLabellingSystem(LabellingSystemId.Domain, out LabellingSystem system);
            Assert.Contains(new LabelAssociation(address, 4), system.AllLabelAssociations);
            Assert.True(labels.TryDeregisterLabelAssociation(LabellingSystemId.Domain, address));
            Assert.False(labels.TryDeregisterLabelAssociation(LabellingSystemId.Domain, address));

            Assert.Equal(new object[] { new LabelAssociation(address, 3), address }, told);
        }
    }
}
