using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using Xunit;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// The rehearsal slots' "RecordReturnIn" controls (RecordReturnInput): one per rehearsal slot, each sending a
    /// switch value to the function its control is assigned to.
    /// </summary>
    public class RecordReturnInputTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class PressedFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Received = new List<ValueEventArgs>();

            public PressedFunction()
                : base(new NetworkFunctionId("RecordReturnInTestFunction", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                       DisplayAs.DisplayAsPathDisplayNumMap, new PathDisplayNumMapValueEventArgs(new List<int>()))
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Received.Add(e);
            }
        }

        [Fact]
        public void Each_rehearsal_slots_control_sends_a_press_to_its_assigned_function()
        {
            // The rehearsal slot range is read from the platform's ranges file, which the start's Init sets up.
            RehearsalDomainsTests.Started.Value.ToString();
            Assigner assigner;
            lock (typeof(Assigner))
                assigner = Assigner.TheAssigner ?? new TestAssigner();
            var type = typeof(Recorder).Assembly.GetType("RehearseMode.RecordReturnInput", true);
            var inputs = ((IEnumerable<object>)type.GetProperty("All").GetValue(null)).ToArray();
            var slots = ((IEnumerable<object>)typeof(Recorder).Assembly.GetType("PRIRORA.RehearseMode.RehearsalSlot", true).GetProperty("All").GetValue(null)).ToArray();
            Assert.Equal(slots.Select(slot => (int)slot.GetType().GetProperty("Number").GetValue(slot)), inputs.Select(input => (int)type.GetProperty("Number").GetValue(input)));

            var function = new PressedFunction();
            var last = inputs.Last();
            var controlId = (ControlId)type.GetProperty("Id").GetValue(last);
            Assert.Equal("RecordReturnIn", controlId.Name);
            assigner.AssignById(controlId, ((AssignableFunction)function).Id);

            type.GetMethod("Send").Invoke(last, new object[] { new SwitchValueEventArgs(SwitchEventType.Press, 0) });

            Assert.Equal(SwitchEventType.Press, Assert.IsType<SwitchValueEventArgs>(Assert.Single(function.Received)).SwitchValue);
        }
    }
}
