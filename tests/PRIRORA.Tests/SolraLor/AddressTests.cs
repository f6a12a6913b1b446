using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class AddressTests
    {
        private static readonly HostID Host = new HostID(0x2A);

        private static readonly Address Component = new Address(Host, 3, 1, IoStyle.Source, 5, 2);

        [Theory]
        [InlineData("*")]
        [InlineData("0000002A")]
        [InlineData("0000002A.3")]
        [InlineData("0000002A.3.1")]
        [InlineData("0000002A.3.1.D5")]
        [InlineData("0000002A.3.1.S5.2")]
        public void TextFormRoundTrips(string text)
        {
            Assert.True(Address.TryParse(text, out Address address));
            Assert.Equal(text, address.ToString());
            Assert.Equal(address, Address.Parse(address.ToString()));
        }

        [Theory]
        [InlineData("LOCALHOST.Madi.1.Input")]
        [InlineData("0000002A.x")]
        [InlineData("0000002A.3.1.5")]
        [InlineData("0000002A.3.1.S5.2.9")]
        [InlineData("")]
        [InlineData(null)]
        public void TryParseRefusesWhatIsNotAnAddress(string text)
        {
            Assert.False(Address.TryParse(text, out Address address));
            Assert.True(address.IsFullyMasked);
        }

        [Fact]
        public void QualificationFollowsTheFieldsGiven()
        {
            Assert.Equal(AddressQualification.FullyMasked, new Address().QualifiedTo);
            Assert.True(new Address(Host).IsHostID);
            Assert.Equal(AddressQualification.Slot, new Address(Host, 3, 1).QualifiedTo);
            Assert.True(new Address(Host, 3, 1, IoStyle.Destination, 5).IsIO);
            Assert.True(Component.IsComponent && Component.IsSource && !Component.IsDestination);
            Assert.Equal(IoStyle.Any, new Address(Host, 3).IOStyle);
            Assert.Equal(ushort.MaxValue, new Address(Host, 3)[AddressQualification.Slot]);
        }

        [Fact]
        public void EqualAddressesHashAlike()
        {
            var keys = new Dictionary<Address, string> { { Component, "c" } };
            Assert.True(keys.ContainsKey(Address.Parse("0000002A.3.1.S5.2")));
            Assert.NotEqual(Component, new Address(Host, 3, 1, IoStyle.Destination, 5, 2));
            Assert.NotEqual(new Address(Host, 0), new Address(Host));
            Assert.Equal(new HostID(0x2A).GetHashCode(), Host.GetHashCode());
        }

        [Fact]
        public void NestingFollowsTheFields()
        {
            Address io = Component.CreateNester();
            Assert.Equal(new Address(Host, 3, 1, IoStyle.Source, 5), io);
            Assert.True(new Address(Host).Nests(Component));
            Assert.True(io.EqualsOrNests(io) && !io.Nests(io));
            Assert.True(Address.FullyMasked.Nests(Component));
            Assert.False(new Address(Host, 3, 1, IoStyle.Destination, 5).EqualsOrNests(Component));
            Assert.False(Component.Nests(io));
            Assert.Equal(Address.FullyMasked, new Address(Host).CreateNester());
        }

        [Fact]
        public void SuperimposeMovesAnAddressIntoAnotherDomain()
        {
            var target = new Address(new HostID(7), 4, 9);
            Assert.Equal(new Address(new HostID(7), 4, 9, IoStyle.Source, 5, 2), target.SuperimposeOn(Component));
            Assert.Equal(AddressQualification.Slot,
                Address.LowestCommonQualification(Component, new Address(Host, 3, 1, IoStyle.Destination, 5, 2)));
            Assert.Equal(AddressQualification.FullyMasked, Address.LowestCommonQualification(Component, target));
        }

        [Fact]
        public void HostIdsOrderAndCompareByValue()
        {
            Assert.False(HostID.Default.IsSet);
            Assert.True(new HostID(1).CompareTo(new HostID(2)) < 0);
            Assert.True(new HostID(3) == new HostID(3));
        }

        [Fact]
        public void AddressTravelsThroughTheDataContractSerializer()
        {
            var serializer = new DataContractSerializer(typeof(Address));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, Component);
                stream.Position = 0;
                Assert.Equal(Component, (Address)serializer.ReadObject(stream));
            }
        }
    }
}
