using System;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// A channel's clear-all-attention button (PerRegularClearAllAttentionLedsFunction, which 135's input source control
    /// builder makes beside the attention controller): it takes presses while the attention controller has control, and a
    /// press clears the attention LEDs through the global clear function.
    /// </summary>
    public class PerRegularClearAllAttentionLedsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class Setter : Parameter<bool>.ISetsValue
        {
            public bool FormattedValue { get; private set; }

            public bool RequestSet(bool value)
            {
                FormattedValue = value;
                ValueUpdated?.Invoke(this, new ParameterValueUpdatedEventArgs<bool>(value, value, true));
                return true;
            }

            public event EventHandler<ParameterValueUpdatedEventArgs<bool>> ValueUpdated;
        }

        [Fact]
        public void APressClearsTheAttentionLedsOnceTheAttentionControllerHasControl()
        {
            // The global clear-all function is made on the shared assigner before this test swaps in its own.
            _ = PRIRORA.Tests.RalneRenPlatform.ConsoleModelViewer.Made;
            _ = GlobalClearAllAttentionLedsFunction.Instance;
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                string name = "PerRegularClearAllAttentionLedsTests." + Guid.NewGuid().ToString("N");
                var attention = new AttentionParameterController(new FunctionId(name + ".Att", AssignerRegularity.PerChan, 1, 0), AutoSection.NotSet);
                var clearAll = new PerRegularClearAllAttentionLedsFunction(new FunctionId(name + ".AtCA", AssignerRegularity.PerChan, 1, 0), attention);
                // A device's clear-attention function, as the local I/O registers it.
                var deviceClear = new BoolParameterControlBoolGenericFunction(new FunctionId(name + ".ClearAtt", AssignerRegularity.PerConsole, 0, 0), new[] { "ClAt" }, AutoSection.NotSet);
                GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(deviceClear);
                var button = new EventAssignerControl(name + ".Button", AssignerRegularity.PerConsole, 0, 0);
                Assigner.TheAssigner.AssignById(button, clearAll.Id);

                button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
                Assert.False(deviceClear.CurrentBoolValue.BoolValue);

                new BoolParameter(name + ".Attention", new Setter()).Attach(attention, ControlLevel.Control);
                button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

                Assert.True(deviceClear.CurrentBoolValue.BoolValue);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
