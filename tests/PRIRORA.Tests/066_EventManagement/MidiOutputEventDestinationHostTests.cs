using System;
using System.Collections.Generic;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.Tests.ConsoleIO;
using Xunit;

namespace PRIRORA.Tests.EventManagement
{
    /// <summary>
    /// The event core's MIDI output destination host: built, it sends its message through the MIDI source it
    /// puts on its event's slot; destroyed, that source is gone and a later fire sends nothing. Made and fired
    /// as GpiOutputEventDestinationHostTests does (the event manager itself is not made here).
    /// </summary>
    public class MidiOutputEventDestinationHostTests
    {
        private static readonly Type HostType = typeof(EventManager).Assembly.GetType("EventManagement.MidiOutputEventDestinationHost", true);

        [Fact]
        public void DestroyedHostNoLongerSendsThroughItsOldOutput()
        {
            LocalTriggerIORegistryTests.Registry();
            var host = (EventDestinationHost)Activator.CreateInstance(HostType, 3321, 1, new SeverityTraceSource("MidiOutputEventDestinationHostTests"));
            Type mementoType = HostType.GetNestedType("MidiOutputEventDestinationHostMemento");
            var memento = (EventModuleHost.EventModuleHostMemento)Activator.CreateInstance(mementoType, 3321, 1, MidiMessage.BuildNoteOn(0, 60, 100), false);
            try
            {
                host.ConfigureFromMemento(memento, null, false);
                host.Build();
                var output = (MidiSelriFen)host.GetRoutable();
                var sent = new List<MidiMessage>();
                output.GeneratedActivity += (sender, e) => sent.Add((MidiMessage)e.Data);

                host.InvokeTest(true);
                host.Destroy();
                host.InvokeTest(true);

                Assert.Equal(new[] { MidiMessage.BuildNoteOn(0, 60, 100) }, sent.ToArray());
            }
            finally
            {
                host.Destroy();
                NetManager.Instance.Domains.Deregister(LocalTriggerIORegistryTests.SlotAddress(3321));
            }
        }
    }
}
