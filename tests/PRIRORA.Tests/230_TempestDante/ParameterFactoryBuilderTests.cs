using System;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.JalveVik.Annotations;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class ParameterFactoryBuilderTests
    {
        // MEF creates the bootstrap component once per process (a shared part); a second one would
        // register its factories again, which the repository refuses.
        internal static readonly Lazy<ParameterFactoryBuilder> bootstrap =
            new Lazy<ParameterFactoryBuilder>(() => new ParameterFactoryBuilder());

        internal sealed class TrimRangeAttribute : DecibelRangeAttribute
        {
            public override DecibelRange BuildRange() => new DecibelRange { LowerLimitDecibels = -40f, UpperLimitDecibels = 40f };
        }

        public enum TrimParameters
        {
            [Factory(typeof(CompensatingTrimGainParameterFactory)), TrimRange, GainCompensationNullOffset(6f)]
            Trim,
        }

        [Fact]
        public void TheRegisteredTrimGainFactoryBuildsATrimWhoseNetworkParameterCarriesTheNullOffset()
        {
            Assert.NotNull(bootstrap.Value);

            var trim = ParameterRangeBuilder.Instance.BuildParameters<TrimParameters>(new ParameterHost())[TrimParameters.Trim];
            trim.BuildNetParameter();

            var net = Assert.IsType<FloatCompensatingTrimGainParameter>(trim.NetParameter);
            Assert.Equal(6f, net.DefaultNullOffset);
            Assert.Equal(40f, net.Range.UpperLimitDecibels);
        }
    }
}
