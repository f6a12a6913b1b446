using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Events;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>The event manager's event list and selected event displays.</summary>
    public class EventListAndDisplayTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ManagerFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public ManagerFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(ValueEventArgs e) => SendToDisplays(e);

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static EventValueEventArgs ServerEvent(int uniqueId, string name, EventTriggerType triggerType, bool enabled) =>
            new EventValueEventArgs(uniqueId, uniqueId + 100, name, EventType.Generic, triggerType, enabled, false, true, true,
                new List<EventSourceType>(), new List<EventDestinationType>(), int.MinValue);

        [Fact]
        public void TheListShowsTheServersEventsAndTheDisplaySendsATriggerTypeChange()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "EventManager.253." };
                var list = new EventListDisplayViewModel(null);
                var display = new EventDisplayViewModel();
                list.BuildAssignerControl(scope, "EventListDisplay");
                display.BuildAssignerControl(scope, "SelectedEventDisplay");
                var listFunction = new ManagerFunction("Event List Display (test)");
                var displayFunction = new ManagerFunction("Selected Event Display (test)");
                Assigner.TheAssigner.AssignById(list.ControlId, listFunction.Id);
                Assigner.TheAssigner.AssignById(display.ControlId, displayFunction.Id);
                var enabledChanges = new List<int>();
                list.EventEnabledStateChanged += (s, e) => enabledChanges.Add(e.IntValue);

                listFunction.Show(new EventListValueEventArgs(new List<EventValueEventArgs>
                {
                    ServerEvent(2, "Doors", EventTriggerType.Any, true),
                    ServerEvent(1, "Lights", EventTriggerType.All, false)
                }));
                Assert.Equal(new[] { "Doors", "Lights" }, list.EventList.Select(e => e.Name).ToArray());
                Assert.Equal(EventTriggerType.All, list.EventWithUniqueId(1).TriggerType);
                Assert.Equal(new[] { 2 }, enabledChanges.ToArray());

                // The trigger menu offers the two combining rules; picking the current one sends nothing.
                Assert.Equal(new[] { EventTriggerType.Any, EventTriggerType.All }, Event.EventTriggerTypeValues.ToArray());
                display.Event = list.EventWithUniqueId(2);
                display.SetEventTriggerType(EventTriggerType.Any);
                display.SetEventTriggerType(EventTriggerType.All);
                var sent = Assert.IsType<SetEventTriggerTypeValueEventArgs>(Assert.Single(displayFunction.Inputs));
                Assert.Equal(2, sent.UniqueId);
                Assert.Equal(EventTriggerType.All, sent.NewTriggerType);
                list.PurgeList();
                Assert.Empty(list.EventList);
            }
            finally
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }
    }
}
