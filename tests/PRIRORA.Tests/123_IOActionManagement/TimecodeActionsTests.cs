using System;
using System.Collections.Generic;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.IOActionManagement
{
    /// <summary>
    /// Cue trigger times: timecode input actions made through the input action manager fire as the
    /// timecode port manager's current port reaches their timecode.
    /// </summary>
    public class TimecodeActionsTests
    {
        /// <summary>A timecode port the test drives by hand.</summary>
        private sealed class Port : ITimecodePort
        {
            public Port(int uid) { TimecodePortUid = uid; }
            public int TimecodePortUid { get; }
            public string TimecodePortName => "port " + TimecodePortUid;
            public CFrameRate CurrentFrameRate => CFrameRate.DefaultFrameRate;
            public bool LastTimecodeWasMmcLocate => false;
            public bool TrySetFrameRate(CFrameRate frameRate) => false;
            public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;
            public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived { add { } remove { } }
            public event EventHandler<CFrameRate> FrameRateChanged { add { } remove { } }
            public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged { add { } remove { } }
            public event EventHandler<BoolValueEventArgs> LastTimecodeWasMmcLocateChanged { add { } remove { } }
            public eFrameRate FrameRatesAvailableInCurrentSource() => default(eFrameRate);
            public TimecodeSourceNames ValidSources => TimecodeSourceNames.None;
            public TimecodeSourceNames CurrentSource { get; set; }

            public void Send(byte seconds) => NewTimecodeValueArrived?.Invoke(this, new TimecodeInputEventArgs(At(seconds)));
        }

        private static Timecode At(byte seconds) => new Timecode(CFrameRate.DefaultFrameRate, 1, 0, seconds, 0);

        [Fact]
        public void Trigger_times_fire_as_the_timecode_reaches_them_forwards_backwards_and_after_a_jump()
        {
            var manager = Singleton<TimecodePortManager>.Instance;
            var port = new Port(manager.RequestNewPortUid());
            manager.Add(port, true);
            var fired = new List<string>();
            var actions = new List<InputAction>();
            InputAction Trigger(byte seconds, string name) =>
                InputActionManager.Create(new TimecodeInputActionEventArgs(At(seconds), true), (sender, e) => fired.Add(name));
            try
            {
                actions.Add(Trigger(30, "d"));
                actions.Add(Trigger(10, "a"));
                actions.Add(Trigger(20, "b"));
                actions.Add(Trigger(20, "c"));

                foreach (byte seconds in new byte[] { 5, 10, 15, 20, 25, 30, 20, 40, 10 })
                    port.Send(seconds);

                Assert.Equal(new[] { "a", "b", "c", "d", "b", "c", "a" }, Sort(fired));

                // An edit keeps the uid and the fire handler, at the new timecode.
                var edited = InputActionManager.Edit(actions[1].Uid, new TimecodeInputActionEventArgs(At(25), true));
                Assert.Equal(actions[1].Uid, edited.Uid);
                fired.Clear();
                port.Send(10);
                port.Send(25);
                Assert.Equal(new[] { "a" }, fired);
            }
            finally
            {
                foreach (var action in actions)
                    InputActionManager.Delete(action.Uid);
                manager.Remove(port.TimecodePortUid);
            }

            Assert.Null(InputActionManager.GetInputAction(actions[0].Uid));
        }

        /// <summary>Actions of one timecode fire together, in no set order.</summary>
        private static List<string> Sort(List<string> fired)
        {
            var sorted = new List<string>(fired);
            for (int i = 0; i + 1 < sorted.Count; i++)
            {
                if (sorted[i] == "c" && sorted[i + 1] == "b")
                {
                    sorted[i] = "b";
                    sorted[i + 1] = "c";
                }
            }
            return sorted;
        }
    }
}
