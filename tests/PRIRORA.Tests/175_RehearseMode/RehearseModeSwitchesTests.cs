using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// The rehearse mode switches as the console's assigner reaches them: the global one, pressed, engages or
    /// disengages rehearse mode on every numbered recorder the recorder registry holds; it follows the
    /// recorders' own states, and takes no input while no recorder is numbered. A recorder slot's switch does
    /// the same for the recorder of its number.
    /// </summary>
    public class RehearseModeSwitchesTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NoChannelsIO : IProvidesRecorderIO
        {
            public SubHost AudioSubHost => null;
            public IEnumerable<Domain> Inputs => Enumerable.Empty<Domain>();
            public IEnumerable<Domain> Outputs => Enumerable.Empty<Domain>();
            public Domain GetInput(ushort zeroBasedIndex) => null;
            public Domain GetOutput(ushort zeroBasedIndex) => null;
            public void Dispose() { }
        }

        /// <summary>The function has one name on the console: one instance per process, with its control.</summary>
        private static readonly Lazy<Tuple<GlobalRehearseModeFunction, EventAssignerControl>> s_function = new Lazy<Tuple<GlobalRehearseModeFunction, EventAssignerControl>>(() =>
        {
            Assigner assigner;
            lock (typeof(Assigner))
                assigner = Assigner.TheAssigner ?? new TestAssigner();
            var function = new GlobalRehearseModeFunction();
            var control = new EventAssignerControl("GlobalRehearseModeTestControl", AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(control, ((AssignableFunction)function.GenericAssignerFunction).Id);
            return Tuple.Create(function, control);
        });

        private static GlobalRehearseModeFunction Function => s_function.Value.Item1;

        private static void Press() => s_function.Value.Item2.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

        private static Recorder NewRecorder(int number)
        {
            var recorder = new Recorder.Factory().BuildRecorder(new NoChannelsIO());
            recorder.RecorderNumber = number;
            return recorder;
        }

        [Fact]
        public void Pressing_the_switch_engages_and_disengages_rehearse_mode_on_every_numbered_recorder()
        {
            _ = Function;
            var first = NewRecorder(41);
            var second = NewRecorder(42);
            var unnumbered = NewRecorder(0);
            try
            {
                Press();
                Assert.True(first.RehearseModeEngaged);
                Assert.True(second.RehearseModeEngaged);
                Assert.False(unnumbered.RehearseModeEngaged);
                Assert.True(Function.CurrentBoolValue.BoolValue);

                Press();
                Assert.False(first.RehearseModeEngaged);
                Assert.False(second.RehearseModeEngaged);
            }
            finally
            {
                first.Dispose();
                second.Dispose();
                unnumbered.Dispose();
            }
        }

        [Fact]
        public void A_recorder_slot_switch_engages_the_recorder_of_its_number_and_is_dead_without_one()
        {
            _ = Function;
            var type = typeof(Recorder).Assembly.GetType("RehearseMode.RecorderRehearseEngagedAssignerFunction");
            var slot = (AssignableFunction)Activator.CreateInstance(type, 46);
            var control = new EventAssignerControl("RecorderSlotRehearseTestControl", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(control, slot.Id);
            Action<SwitchEventType> send = value => control.Send(new SwitchValueEventArgs(value, 0));

            var other = NewRecorder(47);
            var recorder = NewRecorder(46);
            try
            {
                Assert.Same(recorder, type.GetProperty("AssociatedRecorder").GetValue(slot));
                send(SwitchEventType.Press);
                Assert.True(recorder.RehearseModeEngaged);
                Assert.False(other.RehearseModeEngaged);
                send(SwitchEventType.On);
                Assert.True(recorder.RehearseModeEngaged);
                send(SwitchEventType.Press);
                Assert.False(recorder.RehearseModeEngaged);

                // Renumbered away, the recorder is no longer the slot's: presses reach nothing.
                recorder.RecorderNumber = 48;
                Assert.Null(type.GetProperty("AssociatedRecorder").GetValue(slot));
                send(SwitchEventType.On);
                Assert.False(recorder.RehearseModeEngaged);
            }
            finally
            {
                recorder.Dispose();
                other.Dispose();
            }
        }

        [Fact]
        public void A_recorder_slot_switch_made_after_its_recorder_is_bound_to_it_at_once()
        {
            _ = Function;
            var recorder = NewRecorder(49);
            try
            {
                var type = typeof(Recorder).Assembly.GetType("RehearseMode.RecorderRehearseEngagedAssignerFunction");
                var slot = Activator.CreateInstance(type, 49);
                Assert.Same(recorder, type.GetProperty("AssociatedRecorder").GetValue(slot));
            }
            finally
            {
                recorder.Dispose();
            }
        }

        [Fact]
        public void The_switch_follows_the_recorders_and_takes_no_input_without_a_numbered_recorder()
        {
            _ = Function;
            var first = NewRecorder(43);
            var second = NewRecorder(44);
            var late = NewRecorder(0);
            try
            {
                first.RehearseModeEngaged = true;
                Assert.False(Function.CurrentBoolValue.BoolValue);
                second.RehearseModeEngaged = true;
                Assert.True(Function.CurrentBoolValue.BoolValue);

                // A recorder numbered while the switch is on takes rehearse mode; one leaving it
                // turns the switch off without touching the others.
                late.RecorderNumber = 45;
                Assert.True(late.RehearseModeEngaged);
                second.RehearseModeEngaged = false;
                Assert.False(Function.CurrentBoolValue.BoolValue);
                Assert.True(first.RehearseModeEngaged);
            }
            finally
            {
                first.Dispose();
                second.Dispose();
                late.Dispose();
            }

            var unnumbered = NewRecorder(0);
            try
            {
                Assert.DoesNotContain(Recorder.Recorders, recorder => recorder.RecorderNumber != 0);
                Press();
                Assert.False(Function.CurrentBoolValue.BoolValue);
                Assert.False(unnumbered.RehearseModeEngaged);
            }
            finally
            {
                unnumbered.Dispose();
            }
        }
    }
}
