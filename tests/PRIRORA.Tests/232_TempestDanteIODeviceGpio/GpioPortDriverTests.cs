using System.Collections.Generic;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Gpio;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.Tests.TempestDanteIODevice;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceGpio
{
    /// <summary>
    /// A Dante device's GPIO sub-host as GpioComponentBuilder joins it: a GpioPortDriver over the
    /// device's GPIO I/O registered in the GPI I/O registry, its switch parameters read as GPI
    /// inputs and set from routed GPO states.
    /// </summary>
    [Collection("Routing engine")]
    public class GpioPortDriverTests
    {
        /// <summary>The device's value manager: records the switch states requested of the device.</summary>
        private sealed class RequestedStates : IConMonValueManager
        {
            public readonly List<object> States = new List<object>();

            public int? LastRequestThreadId => null;

            public int? ReceivedStateDependencyThreadId => null;

            public bool GetLastReceivedState<T>(out T result)
            {
                result = default(T);
                return false;
            }

            public bool RequestSetState(object state, bool checkLastStateTime, bool pushOutState)
            {
                States.Add(state);
                return true;
            }

            public bool ShouldApplyReceivedState(object state) => true;
        }

        static GpioPortDriverTests()
        {
            RoutingFixture.Router.RouteStreamer.ToString();
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(new GpiSignalStreamer());
        }

        private static SwitchDeviceParameter Attach(DeviceIO deviceIO, string name, RequestedStates requested)
        {
            var parameter = new SwitchDeviceParameter(ParameterHost.Context(name));
            ((ISupportsConMonValueManager)parameter).ConMonValueManager = requested;
            deviceIO.AttachParameters(new DeviceParameter[] { parameter });
            return parameter;
        }

        private static Component Pin(Io io)
        {
            return (Component)NetManager.Instance.Domains.GetDomain(io.Address.CreateNested(1));
        }

        [Fact]
        public void A_devices_GPI_switch_turned_on_requests_the_GPO_switch_it_is_routed_to_on()
        {
            var subHost = new SubHost(RoutingFixture.Desk, 0x232, "GPIO");
            var collection = new DeviceIOCollection(subHost, 1, 1, Signals.Gpio);
            NetManager.Instance.Domains.Register(subHost);
            var input = collection.Inputs.Single();
            var output = collection.Outputs.Single();
            var gpi = Attach(input, "GpiState", new RequestedStates());
            var requested = new RequestedStates();
            Attach(output, "GpoState", requested);

            new GpioPortDriver(collection).RegisterRoutableIO(GpiIoRegistry.Instance);
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Pin(input.NetIO), Pin(output.NetIO)));

            gpi.ProcessNativeValue(true);
            Assert.Equal(new object[] { true }, requested.States);
        }

        [Fact]
        public void A_collection_without_outputs_registers_its_inputs_only()
        {
            var subHost = new SubHost(RoutingFixture.Desk, 0x233, "GPI");
            var collection = new DeviceIOCollection(subHost, 1, 0, Signals.Gpio);
            NetManager.Instance.Domains.Register(subHost);
            Attach(collection.Inputs.Single(), "GpiState", new RequestedStates());
            var dests = GpiIoRegistry.Instance.Dests.AllRoutables.Length;

            new GpioPortDriver(collection).RegisterRoutableIO(GpiIoRegistry.Instance);

            Assert.Equal(dests, GpiIoRegistry.Instance.Dests.AllRoutables.Length);
            Assert.Contains(GpiIoRegistry.Instance.Sources.AllRoutables, s => s.Index == collection.Inputs.Single().NetIO.Index);
        }

        [Fact]
        public void An_output_whose_device_has_no_switch_parameter_ignores_its_states()
        {
            var subHost = new SubHost(RoutingFixture.Desk, 0x234, "GPO");
            var collection = new DeviceIOCollection(subHost, 0, 1, Signals.Gpio);
            NetManager.Instance.Domains.Register(subHost);
            var before = GpiIoRegistry.Instance.Dests.AllRoutables;

            new GpioPortDriver(collection).RegisterRoutableIO(GpiIoRegistry.Instance);
            var output = (OutputDriverBase)GpiIoRegistry.Instance.Dests.AllRoutables.Except(before).Single();

            Assert.Null(Record.Exception(() => output.ReapplyStates()));
        }
    }
}
