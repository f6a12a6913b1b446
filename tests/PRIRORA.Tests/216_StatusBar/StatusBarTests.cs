using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.StatusBarLib
{
    /// <summary>
    /// The status bar, its combiner and its reporters, joined through the assigner as the program
    /// joins them. The status bar and the interpreter are process-wide, so these tests run one at a
    /// time with the other console tests.
    /// </summary>
    [Collection("Console")]
    public class StatusBarTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process, shared with the other parts' tests.</summary>
        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        internal sealed class MessageRecorder : IUserMessageDisplay
        {
            private readonly List<MsgEventArgs> messages = new List<MsgEventArgs>();

            void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs m)
            {
                lock (messages) messages.Add(m);
            }

            public MsgEventArgs[] Messages
            {
                get { lock (messages) return messages.ToArray(); }
            }

            public string[] Texts => Messages.Select(m => m.Message).ToArray();
        }

        /// <summary>A function standing for a display point: it records its input and shows messages.</summary>
        private sealed class RecordingFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public RecordingFunction(FunctionId id) : base(id, DisplayAs.DisplayAsStatusBar) { }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }

            public int ReadySignals => Inputs.OfType<BoolValueEventArgs>().Count(b => b.BoolValue);
        }

        private static EventAssignerControl Watch(FunctionId functionId, string controlName, MessageRecorder shown)
        {
            var control = new EventAssignerControl(controlName, AssignerRegularity.PerConsole, 0, 0);
            control.SetDefaultMessageDisplay(shown);
            TheAssigner().AssignById(control, functionId);
            return control;
        }

        /// <summary>The status bar is set up once, with one display control on its function.</summary>
        internal static readonly Lazy<Tuple<EventAssignerControl, MessageRecorder>> s_statusBar =
            new Lazy<Tuple<EventAssignerControl, MessageRecorder>>(() =>
            {
                TheAssigner();
                StatusBar.Instance.Initialise("StatusBarTests.Bar", AssignerRegularity.PerConsole, 0);
                var shown = new MessageRecorder();
                var control = Watch(new FunctionId("StatusBarTests.Bar", AssignerRegularity.PerConsole, 0, 0), "StatusBarTests.BarDisplay", shown);
                return Tuple.Create(control, shown);
            });

        private static string Type(params string[] lines)
        {
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void TheStatusBarKeepsTheLastHundredMessagesUntilItsDisplayIsReadyAndThenReplaysThem()
        {
            var control = s_statusBar.Value.Item1;
            var shown = s_statusBar.Value.Item2;
            var early = Enumerable.Range(0, 101).Select(i => "Early " + i).ToArray();

            int before = shown.Messages.Length;
            foreach (var text in early)
                StatusBar.SendMessage(new StatusMsgEventArgs(text));
            Assert.Equal(early, shown.Texts.Skip(before));

            before = shown.Messages.Length;
            control.Send(BoolValueEventArgs.True);
            Assert.Equal(early.Skip(1), shown.Texts.Skip(before));

            before = shown.Messages.Length;
            StatusBar.SendMessage(new StatusMsgEventArgs("Late"));
            Type("StatusBar.Resend");
            Assert.Equal(new[] { "Late" }.Concat(early.Skip(1)), shown.Texts.Skip(before));
        }

        [Fact]
        public void TheErrorCommandPutsAnErrorOfTheGivenDurationOnTheStatusBar()
        {
            var shown = s_statusBar.Value.Item2;
            int before = shown.Messages.Length;

            Type("StatusBar.Error \"Disk full\" Long", "StatusBar.Error Oops");

            var errors = shown.Messages.Skip(before).OfType<ErrorMsgEventArgs>().ToArray();
            Assert.Equal(new[] { "Disk full", "Oops" }, errors.Select(e => e.Message));
            Assert.Equal(new[] { StatusMessageDuration.Long, StatusMessageDuration.Standard }, errors.Select(e => e.Duration).ToArray());
        }

        [Fact]
        public void ABlankMessageIsRefusedButAnAcknowledgementNeedsNoText()
        {
            var shown = s_statusBar.Value.Item2;
            int before = shown.Messages.Length;

            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => StatusBar.SendMessage(new StatusMsgEventArgs("   ")));
            StatusBar.SendMessage(new AcknowledgeMsgEventArgs(Guid.NewGuid()));

            Assert.IsType<AcknowledgeMsgEventArgs>(Assert.Single(shown.Messages.Skip(before)));
        }

        [Fact]
        public void AStatusBarMessageDisplayPutsAControlsMessagesOnTheStatusBar()
        {
            var shown = s_statusBar.Value.Item2;
            var function = new RecordingFunction(new FunctionId("StatusBarTests.Source", AssignerRegularity.PerConsole, 0, 0));
            var control = new EventAssignerControl("StatusBarTests.SourceControl", AssignerRegularity.PerConsole, 0, 0);
            control.SetDefaultMessageDisplay(new StatusBarMessageDisplay());
            TheAssigner().AssignById(control, function.Id);
            int before = shown.Messages.Length;

            function.AllSendMessage(new WarningMsgEventArgs("Fan failing"));

            Assert.Equal(new[] { "Fan failing" }, shown.Texts.Skip(before));
        }

        [Fact]
        public void ACombinerGathersTheMessagesOfSeveralBarsAndPassesReadyOnToEachOfThem()
        {
            TheAssigner();
            var first = new RecordingFunction(new FunctionId("StatusBarTests.FirstBar", AssignerRegularity.PerConsole, 0, 0));
            var second = new RecordingFunction(new FunctionId("StatusBarTests.SecondBar", AssignerRegularity.PerConsole, 0, 0));
            var combinedId = new FunctionId("StatusBarTests.Combined", AssignerRegularity.PerConsole, 0, 0);
            new StatusBarCombiner(combinedId,
                new NetworkFunctionId(first.Id, location: AssignerFunctionLocation.Here),
                new NetworkFunctionId(second.Id, location: AssignerFunctionLocation.Here));
            var shown = new MessageRecorder();
            var control = Watch(combinedId, "StatusBarTests.CombinedDisplay", shown);

            first.AllSendMessage(new StatusMsgEventArgs("From the first"));
            second.AllSendMessage(new StatusMsgEventArgs("From the second"));
            int firstReady = first.ReadySignals, secondReady = second.ReadySignals;
            control.Send(BoolValueEventArgs.True);
            control.Send(BoolValueEventArgs.False);

            Assert.Equal(new[] { "From the first", "From the second" }, shown.Texts);
            Assert.Equal(firstReady + 1, first.ReadySignals);
            Assert.Equal(secondReady + 1, second.ReadySignals);
        }

        [Fact]
        public void TheReporterPassesCombinedStatusMessagesToTheStatusBarListener()
        {
            TheAssigner();
            var listener = new RecordingFunction(new FunctionId("StatusBarListener", AssignerRegularity.PerConsole, 0, 0));
            var combined = new RecordingFunction(new FunctionId("Combined Status", AssignerRegularity.PerConsole, 0, 0));
            Singleton<StatusBarMessageReporter>.Instance.Init();
            var message = new StatusMsgEventArgs("Show saved");

            combined.AllSendMessage(message);

            Assert.Same(message, Assert.IsType<MsgValueEventArgs>(listener.Inputs.Last()).MsgValue);
        }
    }
}
