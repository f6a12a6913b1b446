using System;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Parameters;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class ParametersTests
    {
        private sealed class Setter : Parameter<int>.ISetsValue
        {
            public int FormattedValue { get; private set; }

            public bool RequestSet(int value)
            {
                FormattedValue = value;
                return true;
            }

            public event EventHandler<ParameterValueUpdatedEventArgs<int>> ValueUpdated;
        }

        [Fact]
        public void ADeepCloneSetsAndShowsThroughTheSameDeviceSide()
        {
            var setter = new Setter();
            var original = new Parameter<int>("gain", setter) { Family = Families.Device, DisplayAs = DisplayAs.DisplayAsInt };

            var clone = (Parameter<int>)original.DeepClone();
            Assert.True(clone.RequestSet(4));

            Assert.NotSame(original, clone);
            Assert.Equal(4, original.TypedValue);
            Assert.Equal("gain", clone.Name);
            Assert.Equal(Families.Device, clone.Family);
            Assert.Equal(DisplayAs.DisplayAsInt, clone.DisplayAs);
            Assert.Null(clone.Domain);
        }
    }
}
