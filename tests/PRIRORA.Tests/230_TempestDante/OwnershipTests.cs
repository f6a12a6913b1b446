using System.Linq;
using Domain = PRIRORA.SolraLor.Domains.Domain;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.WelveZo.Ownership;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class OwnershipTests
    {
        private static readonly Owner OtherHost = new Owner(new OwnerId(0x1234UL), new OwnerName("OtherDesk"), 0);

        private static LocalOwnershipStateDeviceParameter StateParameter(string name)
        {
            var state = new LocalOwnershipStateDeviceParameter(ParameterHost.Context(name));
            state.BuildNetParameter();
            // As every driver does for its parameters: take what the device reports.
            new PRIRORA.IODevice.Parameter.DeviceParameter[] { state }.ConfigureStatePropagationPolicy();
            return state;
        }

        [Fact]
        public void ADeviceOwnedByAnotherHostMakesItsSubjectParametersReadOnly()
        {
            var state = StateParameter("Own.Other");
            var gain = new IntDeviceParameter(ParameterHost.Context("Own.Other.Gain"), new[] { 0, 1, 2 }, 0);
            var context = new OwnershipContext(Enumerable.Empty<Domain>(), state, new[] { gain });
            using (new LocalOwnershipEnforcer(context))
            {
                state.ProcessNativeValue(OtherHost);

                Assert.Equal(OwnershipState.OtherHost, state.FormattedValue);
                Assert.False(context.LocalHostIsOwner);
                Assert.True(gain.IsReadOnly);
            }
        }

        [Fact]
        public void OwnerNoneReadsAsUnownedAndAMissingOwnerIsRefused()
        {
            var state = StateParameter("Own.None");

            Assert.True(state.ConvertNativeValueToFormattedValue(Owner.None, out var none));
            Assert.Equal(OwnershipState.Unowned, none);
            Assert.False(state.ConvertNativeValueToFormattedValue(null, out var missing));
            Assert.Equal(OwnershipState.Unowned, missing);
        }

        [Fact]
        public void ReleasingOwnershipAsksForOwnerNoneAndOtherOrUnknownCannotBeAskedFor()
        {
            var state = StateParameter("Own.Request");

            Assert.True(state.ConvertFormattedValueToNativeValue(OwnershipState.Unowned, out var release));
            Assert.Same(Owner.None, release);
            Assert.False(state.ConvertFormattedValueToNativeValue(OwnershipState.OtherHost, out _));
            Assert.False(state.ConvertFormattedValueToNativeValue(OwnershipState.Unknown, out _));
        }

        [Fact]
        public void TheOwnAllMacroHasWorkOnlyWhileAnotherHostOwnsADomain()
        {
            var state = StateParameter("Own.Macro");
            var context = new OwnershipContext(Enumerable.Empty<Domain>(), state, Enumerable.Empty<PRIRORA.IODevice.Parameter.DeviceParameter>());
            var macro = new OwnAllUnownedDomainsDeviceParameter(ParameterHost.Context("Own.Macro.All"));

            state.ProcessNativeValue(OtherHost);
            macro.RegisterOwnershipContexts(context);
            Assert.False(macro.IsReadOnly);

            state.ProcessNativeValue(Owner.None);
            Assert.True(macro.IsReadOnly);
        }
    }
}
