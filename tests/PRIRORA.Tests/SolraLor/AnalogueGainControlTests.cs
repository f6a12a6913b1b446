using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    /// <summary>
    /// An input's analogue gain shown and set through its gain offset, as the input source control
    /// section builder joins the two controllers (AttachGainOffsetter).
    /// </summary>
    public class AnalogueGainControlTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class Setter : Parameter<double>.ISetsValue
        {
            public readonly List<double> Requests = new List<double>();

            public double FormattedValue { get; private set; }

            public bool RequestSet(double value)
            {
                Requests.Add(value);
                ReportFromDevice(value);
                return true;
            }

            public void ReportFromDevice(double value)
            {
                var args = new ParameterValueUpdatedEventArgs<double>(value, FormattedValue, true);
                FormattedValue = value;
                ValueUpdated?.Invoke(this, args);
            }

            public event EventHandler<ParameterValueUpdatedEventArgs<double>> ValueUpdated;
        }

        [Fact]
        public void TheGainIsShownAndSetWithTheInputsOffset()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var gain = new AnalogueGainParameterController(new FunctionId("AnalogueGainControlTests.Gain", AssignerRegularity.PerChan, 1, 0), AutoSection.NotSet);
                var offset = new GainOffsetParameterController(new FunctionId("AnalogueGainControlTests.GainOffset", AssignerRegularity.PerChan, 1, 0));
                gain.AttachGainOffsetter(offset.GainOffsetter);
                var gainSetter = new Setter();
                var offsetSetter = new Setter();
                gainSetter.ReportFromDevice(30);
                new DoubleGainParameter("Gain", gainSetter, new DecibelRange()).Attach(gain, ControlLevel.Control);
                new DoubleGainParameter("GainOffset", offsetSetter, new DecibelRange()).Attach(offset, ControlLevel.Control);

                offsetSetter.ReportFromDevice(-20);

                Assert.Equal(10.0, ((RealGenericFunction)gain.GenericFunction).CurrentRealValue.RealValue, 6);
                Assert.Empty(gainSetter.Requests);

                gain.GenericFunction.SetValue(new RealValueEventArgs(15));

                Assert.Equal(new[] { 35.0 }, gainSetter.Requests);
                Assert.Empty(offsetSetter.Requests);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
