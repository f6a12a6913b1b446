using System;
using System.Collections.Generic;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using Xunit;

namespace PRIRORA.Tests.IOActionManagement
{
    /// <summary>
    /// A cue's input and output action slots: each configured slot hosts one action, which the
    /// input and output action managers keep by uid for the console's arm and one-shot commands.
    /// </summary>
    public class ActionsConfigurationTests
    {
        private static readonly InputAction.FireHandler Ignore = (sender, e) => { };

        [Fact]
        public void An_event_output_action_fires_its_external_delegate_and_an_event_input_action_is_not_routable()
        {
            var externallyFired = new List<int>();
            using (var outputs = new MultiOutputActionsConfiguration(1))
            using (var inputs = new MultiInputActionsConfiguration(1, Ignore))
            {
                outputs.ConfigureAction(0, new EventOutputActionEventArgs(new EventInfo(7), true, false));
                inputs.ConfigureAction(0, new EventInputActionEventArgs(new EventModuleInfo(7, 3), true, false));
                outputs.GetAction(0).ExternalActionFire = externallyFired.Add;

                outputs.FireAction(0);

                Assert.Equal(new[] { outputs.GetAction(0).Uid }, externallyFired);
                Assert.False(outputs.GetActionIsRoutable(0));
                Assert.Null(outputs.GetRoutableSource(0));
                Assert.False(inputs.GetActionIsRoutable(0));
                Assert.Null(inputs.GetRoutableDest(0));
                Assert.Equal(0, inputs.GetActionIndexFromEventModuleInfo(7, 3));
                Assert.Equal(-1, inputs.GetActionIndexFromEventModuleInfo(7, null));
                Assert.Equal(-1, outputs.GetActionIndexFromEventModuleInfo(7, 3));
                Assert.Equal(0, outputs.GetActionIndexFromEventModuleInfo(7, null));
            }
        }

        [Fact]
        public void Settings_of_the_same_kind_edit_the_action_in_place_and_another_kind_rebuilds_its_host()
        {
            var built = new List<int>();
            var destroying = new List<int>();
            using (var outputs = new MultiOutputActionsConfiguration(2))
            {
                outputs.BuiltAction += (sender, e) => built.Add(e.Index);
                outputs.DestroyingAction += (sender, e) => destroying.Add(e.Index);

                outputs.ConfigureAction(1, new MidiOutputActionEventArgs(MidiMessage.BuildProgramChange(0, 1), true, false, false));
                var first = outputs.GetAction(1);
                var source = outputs.GetRoutableSource(1);
                outputs.ConfigureAction(1, new MidiOutputActionEventArgs(MidiMessage.BuildProgramChange(0, 2), true, true, false));

                // Edited under the same uid, on the same host and source, and announced once.
                Assert.Equal(first.Uid, outputs.GetAction(1).Uid);
                Assert.NotSame(first, outputs.GetAction(1));
                Assert.Same(source, outputs.GetRoutableSource(1));
                Assert.True(outputs.GetAction(1).OneShot);
                Assert.Same(outputs.GetAction(1), OutputActionManager.GetInputAction(first.Uid));
                Assert.Equal(new[] { 1 }, built);
                Assert.True(outputs.ActionIsConfigured(1, first.Uid));

                outputs.ConfigureAction(1, new EventOutputActionEventArgs(new EventInfo(1), true, false));

                Assert.Equal(new[] { 1 }, destroying);
                Assert.Equal(new[] { 1, 1 }, built);
                Assert.False(outputs.ActionIsConfigured(1, first.Uid));
                Assert.Null(OutputActionManager.GetInputAction(first.Uid));
                Assert.Null(outputs.GetRoutableSource(1));
                Assert.Null(outputs.Settings[0]);
                Assert.IsType<EventOutputActionEventArgs>(outputs.Settings[1]);
            }
        }

        [Fact]
        public void The_managers_arm_and_disarm_configured_actions_by_uid_until_they_are_deconfigured()
        {
            using (var outputs = new MultiOutputActionsConfiguration(1))
            using (var inputs = new MultiInputActionsConfiguration(1, Ignore))
            {
                outputs.ConfigureAction(0, new EventOutputActionEventArgs(new EventInfo(1), true, false));
                inputs.ConfigureAction(0, new MidiInputActionEventArgs(MidiMessage.BuildNoteOn(0, 60, 1), true, false, false));
                int outputUid = outputs.GetAction(0).Uid;
                int inputUid = inputs.GetAction(0).Uid;

                OutputActionManager.SetArmed(outputUid, false);
                OutputActionManager.SetOneShot(outputUid, true);
                InputActionManager.SetArmed(inputUid, false);
                InputActionManager.SetOneShot(inputUid, true);
                Assert.False(outputs.GetAction(0).Armed);
                Assert.True(outputs.GetAction(0).OneShot);
                Assert.Same(inputs.GetAction(0), InputActionManager.GetInputAction(inputUid));
                Assert.False(inputs.GetAction(0).Armed);
                Assert.True(inputs.GetAction(0).OneShot);

                // A disarmed output action does nothing when fired.
                int fired = 0;
                outputs.GetAction(0).ExternalActionFire = uid => fired++;
                outputs.FireAction(0);
                Assert.Equal(0, fired);

                inputs.DeconfigureAction(0);
                outputs.DeconfigureAllActions();

                Assert.Null(inputs.GetAction(0));
                Assert.Null(InputActionManager.GetInputAction(inputUid));
                Assert.Null(OutputActionManager.GetInputAction(outputUid));
                Assert.Empty(outputs.ValidSettings);
            }
        }

        [Fact]
        public void Editing_an_output_action_with_settings_of_another_kind_moves_its_uid_to_that_kinds_store()
        {
            var midi = OutputActionManager.Create(new MidiOutputActionEventArgs(MidiMessage.BuildProgramChange(0, 1), true, false, false));

            var edited = OutputActionManager.Edit(midi.Uid, new EventOutputActionEventArgs(new EventInfo(1), true, false));

            Assert.Equal(midi.Uid, edited.Uid);
            Assert.Same(edited, OutputActionManager.GetInputAction(midi.Uid));
            OutputActionManager.Delete(midi.Uid);
            Assert.Null(OutputActionManager.GetInputAction(midi.Uid));
        }

        [Fact]
        public void Slots_out_of_range_unknown_settings_and_a_disposed_input_configuration_are_refused()
        {
            var inputs = new MultiInputActionsConfiguration(1, Ignore);
            using (var outputs = new MultiOutputActionsConfiguration(1))
            {
                var settings = new EventInputActionEventArgs(new EventInfo(1), true, false);

                Assert.Throws<ArgumentOutOfRangeException>(() => inputs.ConfigureAction(1, settings));
                Assert.Throws<ArgumentOutOfRangeException>(() => outputs.GetAction(1));
                // A timecode action has no host: the cue's trigger time goes to the manager itself.
                var timecode = new TimecodeInputActionEventArgs(new Timecode(CFrameRate.DefaultFrameRate, 1, 0, 0, 0), true);
                Assert.Throws<NotSupportedException>(() => inputs.ConfigureAction(0, timecode));
                Assert.Null(inputs.GetAction(0));

                // A MIDI output action needs a message: without one no action is made.
                outputs.ConfigureAction(0, new MidiOutputActionEventArgs(null, true, false, false));
                Assert.Null(outputs.GetAction(0));

                inputs.Dispose();
                Assert.Throws<NotSupportedException>(() => inputs.ConfigureAction(0, settings));
            }
        }
    }
}
