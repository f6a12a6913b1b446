using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.ConsoleIO;
using Xunit;
using GpiState = PRIRORA.NetworkTypes.GpioLib.Gpi.State;

namespace PRIRORA.Tests.EventManagement
{
    /// <summary>
    /// The event core's GPI output destination host: built, it puts its GPI output on its event's slot
    /// in the console's trigger I/O registry, so that it can be routed; fired, it drives that output by
    /// its action; destroyed, it takes the output away. The host is the part's own (internal) class,
    /// made as the event makes it; the event manager itself is not made here (its event file browser
    /// needs a C: drive), so the host is fired through its test fire, which the manager's enabled
    /// checks do not gate.
    /// </summary>
    public class GpiOutputEventDestinationHostTests
    {
        private static readonly Type HostType = typeof(EventManager).Assembly.GetType("EventManagement.VectorLayoutDriveConverter", true);

        private static EventDestinationHost Host(int eventRoutingId)
        {
            LocalTriggerIORegistryTests.Registry();
            return (EventDestinationHost)Activator.CreateInstance(HostType, eventRoutingId, 1, new SeverityTraceSource("GpiOutputEventDestinationHostTests"));
        }

        private static List<GpiState> Outputs(GpiSelriFen output)
        {
            var states = new List<GpiState>();
            output.GeneratedActivity += (sender, e) => states.Add(((GpiCollection)e.Data).GpiList.Single().Status);
            return states;
        }

        [Fact]
        public void BuiltHostPutsItsOutputOnTheEventSlotAndFiringDrivesIt()
        {
            EventDestinationHost host = Host(3311);
            DomainsManager domains = NetManager.Instance.Domains;
            try
            {
                host.Build();
                var output = (GpiSelriFen)host.GetRoutable();
                Domain io = GpiIoRegistry.Instance.Sources.GetDomain(output);
                Assert.Contains(io, domains.GetSubDomains(LocalTriggerIORegistryTests.SlotAddress(3311)));
                List<GpiState> states = Outputs(output);

                // Momentary, not inverted: on disables the line, off enables it.
                host.InvokeTest(true);
                host.InvokeTest(false);

                Assert.Equal(new[] { GpiState.FallingEdge, GpiState.RisingEdge }, states.ToArray());

                host.Destroy();

                Assert.Null(host.GetRoutable());
                Assert.Null(domains.GetDomain(io.Address));
            }
            finally
            {
                host.Destroy();
                domains.Deregister(LocalTriggerIORegistryTests.SlotAddress(3311));
            }
        }

        [Fact]
        public void LatchingOutputFlipsOnEachTriggerAndIgnoresRelease()
        {
            EventDestinationHost host = Host(3312);
            Type mementoType = HostType.GetNestedType("SelectionStreamDriveConverter");
            var memento = (EventModuleHost.EventModuleHostMemento)Activator.CreateInstance(mementoType, 3312, 1, GpiOutputAction.Latching, false);
            try
            {
                host.ConfigureFromMemento(memento, null, false);
                host.Build();
                List<GpiState> states = Outputs((GpiSelriFen)host.GetRoutable());

                host.InvokeTest(true);
                host.InvokeTest(false);
                host.InvokeTest(true);

                Assert.Equal(new[] { GpiState.FallingEdge, GpiState.RisingEdge }, states.ToArray());
            }
            finally
            {
                host.Destroy();
                NetManager.Instance.Domains.Deregister(LocalTriggerIORegistryTests.SlotAddress(3312));
            }
        }

        [Fact]
        public void DataSavedBeforeVersionOnePointOneIsRemapped()
        {
            EventDestinationHost host = Host(3313);
            Type mementoType = HostType.GetNestedType("SelectionStreamDriveConverter");
            var memento = (EventModuleHost.EventModuleHostMemento)Activator.CreateInstance(mementoType, 3313, 1, GpiOutputAction.Latching, false);
            host.ConfigureFromMemento(memento, null, false);

            // Version 0.5 is older than 1.1, so the old Latching is read as inverted Momentary.
            host.UpdateData(0, 5);

            object saved = host.CreateMemento();
            Assert.Equal(GpiOutputAction.Momentary, mementoType.GetProperty("Action").GetValue(saved));
            Assert.Equal(true, mementoType.GetProperty("Inverted").GetValue(saved));
        }
    }
}
