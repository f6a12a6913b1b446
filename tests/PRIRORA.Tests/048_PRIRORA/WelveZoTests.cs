using System;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.WelveZo.Ownership;
using Xunit;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.Tests.WelveZo
{
    public class VersioningTests
    {
        private static VersionActionAttribute Action(ushort major, VersionedAction action)
        {
            return new VersionActionAttribute(major, 0, action);
        }

        [Fact]
        public void AParameterIsPresentFromItsAddingVersionUntilItsDeprecation()
        {
            Assert.True(ParameterId.GpioLock.IsPresentInVersion(ProtocolVersions.InitialVersion));
            Assert.False(ParameterId.GpioLock.IsPresentInVersion(ProtocolVersions.VersionOne));
            Assert.False(ParameterId.AuditionState.IsPresentInVersion(ProtocolVersions.InitialVersion));
            Assert.True(ParameterId.AuditionState.IsPresentInVersion(ProtocolVersions.VersionOneDotFour));
            Assert.False(ParameterId.EventCount.IsPresentInVersion(ProtocolVersions.VersionOneDotTwo));
            Assert.True(ParameterId.EventCount.IsPresentInVersion(ProtocolVersions.VersionOneDotThree));
        }

        [Fact]
        public void TheLatestAdditionAndTheEarliestDeprecationCount()
        {
            var history = new VersionedActionHistory(new ISpecifiesVersionedAction[]
            {
                Action(1, VersionedAction.Add), Action(2, VersionedAction.Add),
                Action(4, VersionedAction.Deprecate), Action(3, VersionedAction.Deprecate)
            });

            Assert.False(history.ResolveVersion(new Version(1, 5)));
            Assert.True(history.ResolveVersion(new Version(2, 9)));
            Assert.False(history.ResolveVersion(new Version(3, 0)));
        }

        [Fact]
        public void AHistoryWithoutAdditionCannotResolveAndADeprecationNotAfterAdditionIsRefused()
        {
            Assert.Null(new VersionedActionHistory(new[] { Action(1, VersionedAction.Deprecate) })
                .ResolveVersion(new Version(2, 0)));
            Assert.Throws<ArgumentException>(() => new VersionedActionHistory(new[]
            {
                Action(2, VersionedAction.Add), Action(2, VersionedAction.Deprecate)
            }));
        }

        [VersionAction(2, 0, VersionedAction.Add)]
        private class Outer
        {
            [VersionAction(1, 0, VersionedAction.Add)]
            public class Inner
            {
            }
        }

        [Fact]
        public void ANestedTypeIsBoundByItsEnclosingType()
        {
            Assert.False(typeof(Outer.Inner).IsPresentInVersion(new Version(1, 5)));
            Assert.True(typeof(Outer.Inner).IsPresentInVersion(new Version(2, 0)));
        }

        [VersionAction(1, 0, VersionedAction.Add)]
        private enum Aliased
        {
            First = 1,
            Second = 2,
            AlsoSecond = 2
        }

        [Fact]
        public void AnEnumWithTwoNamesForOneValueGetsOneHistoryPerValue()
        {
            var histories = VersioningExtensions.GetVersionedActionHistories<Aliased>();

            Assert.Equal(2, histories.Count);
            Assert.True(histories[Aliased.AlsoSecond].ResolveVersion(new Version(1, 0)));
        }
    }

    public class ParameterIdHelpersTests
    {
        [Fact]
        public void DependencyOrderPutsEveryParameterOnceAfterWhatItDependsOn()
        {
            var order = ParameterIdHelpers.DependencyOrdered.ToList();

            Assert.Equal(ParameterIdHelpers.Defined.OrderBy(id => id), order.OrderBy(id => id));
            foreach (var dependency in new[] { ParameterId.AutoPadEnable, ParameterId.OperatingLevel, ParameterId.PadState })
                Assert.True(order.IndexOf(dependency) < order.IndexOf(ParameterId.MicGain));
            // Parameters not addressed by channel come before those that are.
            Assert.True(order.IndexOf(ParameterId.DeviceProtect) < order.IndexOf(ParameterId.AdcClip));
        }

        [Fact]
        public void EachParametersRulesAreReadFromItsAttributes()
        {
            Assert.True(ParameterId.GpoState.IsDereferencedByChannel());
            Assert.True(ParameterId.GpoState.IsResettable());
            Assert.True(ParameterId.GpoState.ShouldBypassBuffering());
            Assert.True(ParameterId.SerialData.UsesStatelessStream());
            Assert.False(ParameterId.SerialData.IsDereferencedByChannel());
            Assert.True(ParameterId.Owner.IsDereferencedByOwnershipDomain());
            Assert.False(ParameterId.DeviceProtect.IsResettable());
            Assert.False(((ParameterId) 3).IsDefined());
            Assert.True(ParameterId.EventCount.IsDefined());
        }

        [Fact]
        public void WorkCostIsTheStatedCostOrTheCurrentDefault()
        {
            var defaultCost = WorkCostAttribute.DefaultWorkCostMs;
            try
            {
                Assert.Equal(125U, ParameterId.Owner.CalculateWorkCostInMs());
                WorkCostAttribute.DefaultWorkCostMs = 40U;
                Assert.Equal(40U, ParameterId.BulkStatus.CalculateWorkCostInMs());
            }
            finally
            {
                WorkCostAttribute.DefaultWorkCostMs = defaultCost;
            }
        }
    }

    public class OwnershipTests
    {
        [Fact]
        public void ADomainTakesAnIndexExactlyWhenItsIdIsIndexed()
        {
            Assert.True(DomainId.Gpo.IsIndexed());
            Assert.False(DomainId.Device.IsIndexed());
            Assert.Null(Domain.Build(DomainId.Gpo, Domain.NoIndex, 1));
            Assert.Null(Domain.Build(DomainId.Device, 2, 1));

            var gpo = Domain.Build(DomainId.Gpo, 2, 1);
            Assert.Equal("Gpo.2 tier 1", gpo.ToString());
            Assert.Equal(new Domain(DomainId.Gpo, 2, 1), gpo);
            Assert.NotEqual(new Domain(DomainId.Gpo, 2, 2), gpo);
            Assert.Equal("Device tier 0", Domain.Build(DomainId.Device, Domain.NoIndex, 0).ToString());
        }

        [Fact]
        public void AnOwnerNameIsThirtyTwoPaddedAsciiBytes()
        {
            var name = new OwnerName("Desk");

            Assert.Equal(32, name.AsciiBytes.Length);
            Assert.Equal("Desk", name.ToString());
            Assert.Equal(name, new OwnerName(name.AsciiBytes));
            Assert.NotEqual(name, new OwnerName("Desk2"));
        }

        [Fact]
        public void NamesThatAreNotShortAsciiTextAreRefused()
        {
            Assert.False(OwnerName.StringDefinesValidName(new string('a', 33)));
            Assert.False(OwnerName.StringDefinesValidName("D\u00e9sk"));
            Assert.False(OwnerName.StringDefinesValidName("  "));
            Assert.True(OwnerName.StringDefinesValidName(new string('a', 32)));
            Assert.Throws<ArgumentException>(() => new OwnerName("D\u00e9sk"));

            var bytes = new byte[32];
            bytes[0] = 0x80;
            Assert.False(OwnerName.BytesDefineValidName(bytes));
            Assert.False(OwnerName.BytesDefineValidName(new byte[31]));
        }

        [Fact]
        public void OwnersAreEqualByIdNameAndLevel()
        {
            var owner = new Owner(new OwnerId(42), new OwnerName("Desk"), 3);

            Assert.Equal(new Owner(new OwnerId(42), new OwnerName("Desk"), 3), owner);
            Assert.NotEqual(new Owner(new OwnerId(42), new OwnerName("Desk"), 4), owner);
            Assert.Equal("0000002a Desk [level 3]", owner.ToString());
            Assert.Equal("None", new Owner(new OwnerId(0), new OwnerName(new byte[32])).ToString());
        }
    }
}
