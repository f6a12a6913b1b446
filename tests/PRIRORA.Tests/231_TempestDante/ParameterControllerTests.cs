using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.Tests.TempestDanteIODevice;
using Xunit;
using AnalogueInputMode = PRIRORA.WelveZo.AnalogueInputMode;

namespace PRIRORA.Tests.TempestDanteIODeviceGenericControl
{
    /// <summary>
    /// The Dante devices' parameter controllers: the factories the part's composer registers with
    /// SolraLor's profiler, joining a device's net parameters to surface functions.
    /// </summary>
    [Collection("Console")]
    public class ParameterControllerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static int s_next;

        private static EventAssignerControl Control(GenericFunction function)
        {
            var control = new EventAssignerControl("ParameterControllerTests." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            TheAssigner().AssignById(control, ((AssignableFunction)function.GenericAssignerFunction).Id);
            return control;
        }

        private static AnalogueInputModeDeviceParameter InputMode(string name)
        {
            var mode = new AnalogueInputModeDeviceParameter(ParameterHost.Context(name));
            mode.BuildNetParameter();
            return mode;
        }

        [Fact]
        public void The_input_mode_of_a_device_is_shown_as_an_enum_and_set_from_the_surface()
        {
            TheAssigner();
            Profiler.Instance.RegisterParameterControllerFactories(new AnalogueInputModeParameterControllerFactory());
            var mode = InputMode("ParameterControllerTests.Mode");
            var range = new ParameterRangeController(new FunctionIdFactory(AssignerRegularity.PerRemoteIODevice, 231, 1));

            range.ConnectParameters(new Host(new HostID(0x231), "Stage box"), new[] { mode.NetParameter });
            var controller = range.GetParameterControllerForParameter(mode.NetParameter);
            var function = (EnumGenericFunction<AnalogueInputMode>)controller.GenericFunction;

            Assert.True(mode.ProcessNativeValue((object)AnalogueInputMode.Line, false));
            Assert.Equal(AnalogueInputMode.Line, function.CurrentEnumValue.EnumValue);

            Control(function).Send(EnumValueEventArgs<AnalogueInputMode>.GetEnumValueEventArgs(AnalogueInputMode.Mic));

            Assert.Equal(AnalogueInputMode.Mic, mode.FormattedValue);
        }

        [Fact]
        public void The_mic_switch_is_on_in_mic_mode_and_a_press_in_line_mode_sets_mic()
        {
            TheAssigner();
            var mode = InputMode("ParameterControllerTests.MicSwitch");
            var controller = new DanteMicModeParameterController(new FunctionId("ParameterControllerTests.Mic", AssignerRegularity.PerRemoteIODevice, 231, 2), AutoSection.NotSet);
            var function = (BoolGenericFunction)controller.GenericFunction;
            mode.NetParameter.Attach(controller, ControlLevel.Control);

            Assert.True(mode.ProcessNativeValue((object)AnalogueInputMode.Mic, false));
            Assert.True(function.CurrentBoolValue.BoolValue);
            Assert.True(mode.ProcessNativeValue((object)AnalogueInputMode.Line, false));
            Assert.False(function.CurrentBoolValue.BoolValue);

            Control(function).Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Equal(AnalogueInputMode.Mic, mode.FormattedValue);
        }

        [Fact]
        public void A_device_owner_name_parameter_is_shown_on_its_text_function()
        {
            TheAssigner();
            Profiler.Instance.RegisterParameterControllerFactories(new OwnerNameParameterFactory());
            var setter = new NameSetter();
            var owner = new OwnerNameParameter("ParameterControllerTests.Owner", setter);
            var range = new ParameterRangeController(new FunctionIdFactory(AssignerRegularity.PerRemoteIODevice, 231, 3));

            range.ConnectParameters(new Host(new HostID(0x232), "Owned box"), new Parameter[] { owner });
            setter.Report("Console 2");

            var controller = range.GetParameterControllerForParameter(owner);
            Assert.IsType<OwnerNameParameterController>(controller);
            Assert.Equal("Console 2", ((OwnerNameGenericFunction)controller.GenericFunction).CurrentTextValue.TxtValue);
        }

        [Fact]
        public void The_ownership_switch_offers_to_take_a_device_another_host_owns()
        {
            TheAssigner();
            Profiler.Instance.RegisterParameterControllerFactories(new LocalOwnershipStateParameterControllerFactory());
            var setter = new OwnershipSetter();
            var ownership = new EnumParameter<OwnershipState>("ParameterControllerTests.Ownership", setter);
            var range = new ParameterRangeController(new FunctionIdFactory(AssignerRegularity.PerRemoteIODevice, 231, 4));
            range.ConnectParameters(new Host(new HostID(0x233), "Shared box"), new Parameter[] { ownership });
            var enumFunction = (EnumGenericFunction<OwnershipState>)range.GetParameterControllerForParameter(ownership).GenericFunction;
            var switchId = ((AssignableFunction)enumFunction.GenericAssignerFunction).Id;
            var leds = new List<ValueEventArgs>();
            var prepares = new List<PrepareEventArgs>();
            var control = new EventAssignerControl("ParameterControllerTests." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => leds.Add(e);
            control.PrepareChanged += (s, e) => prepares.Add(e);
            TheAssigner().AssignById(control, new FunctionId(switchId.Name + ".Switch", switchId.Regularity, switchId.Regular, switchId.Index));

            setter.Report(OwnershipState.OtherHost);

            Assert.Equal(OwnershipState.OtherHost, enumFunction.CurrentEnumValue.EnumValue);
            Assert.Equal(LedValueEventArgs.On, leds.Last());
            Assert.Equal(new[] { "Take", "Take" }, prepares.Last().Legends);

            setter.Report(OwnershipState.LocalHost);

            Assert.Equal(new[] { "Rel ", "Release" }, prepares.Last().Legends);
        }

        private sealed class OwnershipSetter : Parameter<OwnershipState>.ISetsValue
        {
            public OwnershipState FormattedValue { get; private set; }

            public bool RequestSet(OwnershipState value) => false;

            public void Report(OwnershipState value)
            {
                var args = new ParameterValueUpdatedEventArgs<OwnershipState>(value, FormattedValue, true);
                FormattedValue = value;
                ValueUpdated?.Invoke(this, args);
            }

            public event System.EventHandler<ParameterValueUpdatedEventArgs<OwnershipState>> ValueUpdated;
        }

        private sealed class NameSetter : Parameter<string>.ISetsValue
        {
            public string FormattedValue { get; private set; }

            public bool RequestSet(string value) => false;

            public void Report(string value)
            {
                var args = new ParameterValueUpdatedEventArgs<string>(value, FormattedValue, true);
                FormattedValue = value;
                ValueUpdated?.Invoke(this, args);
            }

            public event System.EventHandler<ParameterValueUpdatedEventArgs<string>> ValueUpdated;
        }
    }
}
