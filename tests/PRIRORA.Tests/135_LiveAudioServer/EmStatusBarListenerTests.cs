using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The start's "Initialise EM StatusBar Listener" step: 013's status bar listener pulses its output LED
    /// for an error message put to it, and not for a warning.
    /// </summary>
    public class EmStatusBarListenerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void AnErrorMessagePulsesTheOutputLedAndAWarningDoesNot()
        {
            // 216's status bar test registers its own "StatusBarListener": what stands under the two ids is
            // stood aside while the listener's functions are tried, and they go afterwards.
            var ids = new[] { new FunctionId("StatusBarListener", AssignerRegularity.PerConsole, 0, 0),
                              new FunctionId("StatusBarListenerOutput", AssignerRegularity.PerConsole, 0, 0) };
            var functions = (IDictionary)typeof(Assigner).GetField("_localFunctions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s_assigner.Value);
            var before = new object[ids.Length];
            lock (functions)
                for (int i = 0; i < ids.Length; i++) { before[i] = functions[ids[i].HashU64]; functions.Remove(ids[i].HashU64); }
            try
            {
                ErrorPulsesTheLed(s_assigner.Value);
            }
            finally
            {
                lock (functions)
                    for (int i = 0; i < ids.Length; i++) { functions.Remove(ids[i].HashU64); if (before[i] != null) functions[ids[i].HashU64] = before[i]; }
            }
        }

        private static void ErrorPulsesTheLed(Assigner assigner)
        {
            Singleton<StatusBarMessageListener>.Instance.Init();

            var shown = new List<LedStatus>();
            var led = new EventAssignerControl("EmStatusBarListenerTests.Led", AssignerRegularity.PerConsole, 0, 0);
            led.DisplayChanged += (s, e) => { if (e is LedValueEventArgs v) lock (shown) shown.Add(v.LedStatus); };
            assigner.AssignById(led, new FunctionId("StatusBarListenerOutput", AssignerRegularity.PerConsole, 0, 0));
            var input = new EventAssignerControl("EmStatusBarListenerTests.Input", AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignById(input, new FunctionId("StatusBarListener", AssignerRegularity.PerConsole, 0, 0));

            lock (shown) shown.Clear();
            input.Send(new MsgValueEventArgs(new WarningMsgEventArgs("warning")));
            Thread.Sleep(300);
            lock (shown) Assert.Empty(shown);

            input.Send(new MsgValueEventArgs(new ErrorMsgEventArgs("error")));
            for (int i = 0; i < 50; i++)
            {
                lock (shown) if (shown.Count >= 2) break;
                Thread.Sleep(50);
            }
            lock (shown) Assert.Equal(new[] { LedStatus.On, LedStatus.Off }, shown.ToArray());
        }
    }
}
