using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ProjectLib
{
    /// <summary>
    /// The project server's command feedback: command status reaches the caller's progress feedback
    /// and the status functions on the desk.
    /// </summary>
    public class CommandFeedbackTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process, as in the program.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>One feedback per process, as the server has: its status functions have fixed names.</summary>
        private static readonly Lazy<CommandFeedback> s_feedback = new Lazy<CommandFeedback>(() => { var unused = s_assigner.Value; return new CommandFeedback(); });

        private static int s_next = 1000;

        private static List<ValueEventArgs> Displays(string functionName)
        {
            var control = new EventAssignerControl("Probe." + functionName + "." + System.Threading.Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            var displays = new List<ValueEventArgs>();
            control.DisplayChanged += (s, e) => displays.Add(e);
            s_assigner.Value.AssignById(control, new FunctionId(functionName, AssignerRegularity.PerConsole, 0, 0));
            return displays;
        }

        private static ServerCommandDataEventArgs Status(int id, CommandState state, int percent = 0, CommandType type = CommandType.UserSave, bool statusBar = false)
        {
            return new ServerCommandDataEventArgs(new ServerCommandData
            {
                Id = id, State = state, CompletionPercent = percent, CmdType = type, NeedsStatusBarIndicator = statusBar
            });
        }

        [Fact]
        public void CommandStatusReachesTheCallersProgressFeedbackUntilTheCommandFinishes()
        {
            var feedback = s_feedback.Value;
            int id = System.Threading.Interlocked.Increment(ref s_next);
            var progress = new List<int>();
            var data = new ProgressFeedbackData { Handler = (s, e) => progress.Add(((IntValueEventArgs)e).IntValue) };
            var relayed = new List<CommandState>();
            EventHandler<ServerCommandDataEventArgs> listener = (s, e) => { if (e.Data.Id == id) relayed.Add(e.Data.State); };
            feedback.CommandExecutionStatechanged += listener;
            try
            {
                feedback.RegisterCommandIdFeedbackHandler(id, data);
                feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandExecuting, 100));
                Assert.False(data.CompletionResetEvent.WaitOne(0));
                feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandFinished, 100));
                // Once finished the handler is gone: later status for the id reaches no one.
                feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandFinished, 100));
            }
            finally
            {
                feedback.CommandExecutionStatechanged -= listener;
            }

            // A running command reports at most 99; only the finish reports 100.
            Assert.Equal(new[] { 99, 100 }, progress.ToArray());
            Assert.True(data.CompletionResetEvent.WaitOne(0));
            Assert.Equal(new[] { CommandState.CommandExecuting, CommandState.CommandFinished, CommandState.CommandFinished }, relayed.ToArray());
        }

        [Fact]
        public void AFailingProgressHandlerStillReleasesTheWaiterWhenTheCommandFinishes()
        {
            var feedback = s_feedback.Value;
            int id = System.Threading.Interlocked.Increment(ref s_next);
            int calls = 0;
            var data = new ProgressFeedbackData { Handler = (s, e) => { calls++; throw new InvalidOperationException("display gone"); } };

            feedback.RegisterCommandIdFeedbackHandler(id, data);
            feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandFinished, 100));
            // The entry is gone too: a later status for the id calls no handler.
            feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandFinished, 100));

            Assert.True(data.CompletionResetEvent.WaitOne(0));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void CommandDetailsGoToTheDeskOnlyWhenTheyChange()
        {
            var feedback = s_feedback.Value;
            var details = Displays("ShowfileCommandDetails");
            int before = details.Count;
            int id = System.Threading.Interlocked.Increment(ref s_next);

            feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandExecuting, 10, CommandType.CheckUnsaved));
            feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandExecuting, 50, CommandType.CheckUnsaved));
            // Pending status leaves the details as they were.
            feedback.OnCommandStatusChange(this, Status(id + 1, CommandState.CommandPending, 0, CommandType.UserLoad));
            feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandFinished, 100, CommandType.CheckUnsaved));

            var sent = details.GetRange(before, details.Count - before).ConvertAll(d => (CommandDetailsValueEventArgs)d);
            Assert.Equal(2, sent.Count);
            Assert.Equal(CommandType.CheckUnsaved, sent[0].CmdType);
            Assert.True(sent[0].IsCmdExecuting);
            Assert.False(sent[1].IsCmdExecuting);
        }

        [Fact]
        public void SavingShowsOverTheSaveStatusExceptForAClear()
        {
            var feedback = s_feedback.Value;
            var status = Displays("ShowfileCommandStatus");
            int id = System.Threading.Interlocked.Increment(ref s_next);
            Func<SaveStatus> shown = () => ((ProjectSaveStatusEventArgs)status[status.Count - 1]).CurrentSaveStatus;

            feedback.OnSavedStatusChange(this, new SaveStatusEventArgs { CurrentSaveStatus = SaveStatus.Unsaved });
            Assert.Equal(SaveStatus.Unsaved, shown());

            feedback.OnCommandStatusChange(this, Status(id, CommandState.CommandExecuting, 10, CommandType.BackgroundSave, statusBar: true));
            Assert.Equal(SaveStatus.SaveOrLoadInProgress, shown());

            feedback.OnCommandStatusChange(this, Status(id + 1, CommandState.CommandExecuting, 10, CommandType.Clear, statusBar: true));
            Assert.Equal(SaveStatus.Unsaved, shown());

            feedback.OnCommandStatusChange(this, Status(id + 1, CommandState.CommandFinished, 100, CommandType.Clear));
            feedback.OnSavedStatusChange(this, new SaveStatusEventArgs { CurrentSaveStatus = SaveStatus.SavedToBackgroundFile });
            Assert.Equal(SaveStatus.SavedToBackgroundFile, shown());
        }

        [Fact]
        public void BackgroundSaveCountsAsInProgressOnlyBeforeItCompletes()
        {
            var feedback = s_feedback.Value;
            feedback.OnBgndSaveProgressChanged(this, new ProgressEventArgs(50));
            Assert.True(feedback.BackgroundSaveInProgress);
            feedback.OnBgndSaveProgressChanged(this, new ProgressEventArgs(100));
            Assert.False(feedback.BackgroundSaveInProgress);
        }
    }
}
