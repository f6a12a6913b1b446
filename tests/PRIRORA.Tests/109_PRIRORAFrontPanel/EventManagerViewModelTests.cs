using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.Data
{
    /// <summary>
    /// The event manager: loading it builds its displays in event list 1 and its twelve labels one per strip,
    /// where 109's group builders place them, and the server's event states reach the selected event's state.
    /// </summary>
    public class EventManagerViewModelTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ManagerFunction : AssignerFunction
        {
            public ManagerFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(ValueEventArgs e) => SendToDisplays(e);

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void LoadingBuildsTheDisplaysAndLabelsAndTheServersStatesReachTheSelectedEvent()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var manager = new EventManagerViewModel();
                manager.Load();

                Assert.Equal(new ControlId("Manager.EventStateListDisplay", AssignerRegularity.PerEvent, 1, 0), manager.StatesViewModel.ControlId);
                Assert.Equal(12, manager.ExtendedLabels.Labels.Count);
                Assert.Equal(new ControlId("EventManagerLabel.ExtendedLabelValue1", AssignerRegularity.PerStrip, 3, 0),
                    manager.ExtendedLabels.Labels[2].LabelValue1.ControlId);

                var listFunction = new ManagerFunction("Event List Display (109 test)");
                var statesFunction = new ManagerFunction("Event State List Display (109 test)");
                Assigner.TheAssigner.AssignById(manager.ListViewModel.ControlId, listFunction.Id);
                Assigner.TheAssigner.AssignById(manager.StatesViewModel.ControlId, statesFunction.Id);
                listFunction.Show(new EventListValueEventArgs(new List<EventValueEventArgs>
                {
                    new EventValueEventArgs(2, 102, "Doors", EventType.Generic, EventTriggerType.Any, true, false, true, true,
                        new List<EventSourceType>(), new List<EventDestinationType>(), int.MinValue)
                }));
                manager.SelectedEventViewModel.Event = manager.ListViewModel.EventWithUniqueId(2);
                Assert.False(manager.StatesViewModel.SelectedEventState);

                // A state of an event the list does not hold is dropped.
                statesFunction.Show(new EventStateListValueEventArgs(new List<EventStateValueEventArgs>
                {
                    new EventStateValueEventArgs(2, true),
                    new EventStateValueEventArgs(9, true)
                }));
                Assert.True(manager.StatesViewModel.SelectedEventState);
                manager.SelectedEventViewModel.Event = null;
                Assert.False(manager.StatesViewModel.SelectedEventState);
                manager.UnloadAllAssignerChildren();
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
