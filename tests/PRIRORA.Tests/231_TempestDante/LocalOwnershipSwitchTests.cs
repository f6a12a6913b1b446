using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.Grouping;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.TempestDante.JalveVik.Ownership;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceGenericControl
{
    /// <summary>
    /// The input source control's local ownership switch, as 135's factory and builder make it: a
    /// press claims the device for this host, a press while claimed hands it back (asks for
    /// OtherHost), through the device's ownership parameter; the section's action display follows.
    /// </summary>
    [Collection("Console")]
    public class LocalOwnershipSwitchTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void A_press_claims_a_device_another_host_owns_and_a_second_press_hands_it_back()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var controller = new GroupedLocalOwnershipStateParameterController(new FunctionId("LocalOwnership A", AssignerRegularity.PerDspChan, 3, 0), AutoSection.NotSet);
                var action = new LocalOwnershipActionAssignerFunction(new FunctionId("LocalOwnershipAction A", AssignerRegularity.PerDspChan, 3, 0), controller);
                var device = new OwnershipSetter();
                device.Report(OwnershipState.OtherHost);
                new EnumParameter<OwnershipState>("LocalOwnershipSwitchTests.Ownership", device).Attach(controller, ControlLevel.Control);

                var prepares = new List<PrepareEventArgs>();
                var shown = new List<ValueEventArgs>();
                var control = new EventAssignerControl("LocalOwnershipSwitchTests.Switch", AssignerRegularity.PerConsole, 0, 0);
                control.PrepareChanged += (s, e) => prepares.Add(e);
                assigner.AssignById(control, ((AssignableFunction)controller.GenericFunction.GenericAssignerFunction).Id);
                var display = new EventAssignerControl("LocalOwnershipSwitchTests.Action", AssignerRegularity.PerConsole, 0, 0);
                display.DisplayChanged += (s, e) => shown.Add(e);
                assigner.AssignById(display, action.Id);

                Assert.Empty(device.Requests);
                Assert.Equal(new[] { "Take", "Take" }, prepares.Last().Legends);

                control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
                Assert.Equal(OwnershipState.LocalHost, Assert.Single(device.Requests));

                device.Report(OwnershipState.LocalHost);
                Assert.Equal(new[] { "Rel ", "Release" }, prepares.Last().Legends);
                Assert.Equal(OwnershipState.LocalHost, ((EnumValueEventArgs<OwnershipState>)shown.Last()).EnumValue);

                control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
                Assert.Equal(2, device.Requests.Count);
                Assert.Equal(OwnershipState.OtherHost, device.Requests[1]);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void A_slave_shown_again_gives_its_masters_its_ownership_back()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var controller = new GroupedLocalOwnershipStateParameterController(new FunctionId("LocalOwnership B", AssignerRegularity.PerDspChan, 4, 0), AutoSection.NotSet);
                var slave = new LocalOwnershipActionAssignerFunction(new FunctionId("LocalOwnershipAction B", AssignerRegularity.PerDspChan, 4, 0), controller);
                var master = new LocalOwnershipActionAssignerFunction(new FunctionId("LocalOwnershipAction B", AssignerRegularity.PerChan, 4, 0), null);
                ((IMasterSlaveGroupingComponent)slave).MasterSlaveGroupingProvider = new Grouping(master, null);
                ((IMasterSlaveGroupingComponent)master).MasterSlaveGroupingProvider = new Grouping(null, slave);
                var shown = new List<ValueEventArgs>();
                var display = new EventAssignerControl("LocalOwnershipSwitchTests.Master", AssignerRegularity.PerConsole, 0, 0);
                display.DisplayChanged += (s, e) => shown.Add(e);
                assigner.AssignById(display, master.Id);
                var device = new OwnershipSetter();
                device.Report(OwnershipState.LocalHost);
                var ownership = new EnumParameter<OwnershipState>("LocalOwnershipSwitchTests.Grouped", device);

                ownership.Attach(controller, ControlLevel.Control);
                ownership.Attach(controller, ControlLevel.None);
                Assert.Equal(OwnershipState.Unknown, ((EnumValueEventArgs<OwnershipState>)shown.Last()).EnumValue);
                ownership.Attach(controller, ControlLevel.Control);

                Assert.Equal(OwnershipState.LocalHost, ((EnumValueEventArgs<OwnershipState>)shown.Last()).EnumValue);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        private sealed class Grouping : IProvidesMasterSlaveGrouping
        {
            private readonly object m_master;
            private readonly object m_slave;

            public Grouping(object master, object slave)
            {
                m_master = master;
                m_slave = slave;
            }

            public IEnumerable<T> GetMasters<T>() where T : IMasterSlaveGroupingComponent => new[] { m_master }.OfType<T>();

            public IEnumerable<T> GetSlaves<T>() where T : IMasterSlaveGroupingComponent => new[] { m_slave }.OfType<T>();

            public event System.EventHandler MastersChanged { add { } remove { } }

            public event System.EventHandler SlavesChanged { add { } remove { } }
        }

        private sealed class OwnershipSetter : Parameter<OwnershipState>.ISetsValue
        {
            public List<OwnershipState> Requests { get; } = new List<OwnershipState>();

            public OwnershipState FormattedValue { get; private set; }

            public bool RequestSet(OwnershipState value)
            {
                Requests.Add(value);
                return true;
            }

            public void Report(OwnershipState value)
            {
                var args = new ParameterValueUpdatedEventArgs<OwnershipState>(value, FormattedValue, true);
                FormattedValue = value;
                ValueUpdated?.Invoke(this, args);
            }

            public event System.EventHandler<ParameterValueUpdatedEventArgs<OwnershipState>> ValueUpdated;
        }
    }
}
