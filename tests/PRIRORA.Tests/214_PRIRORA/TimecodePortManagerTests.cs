using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class TimecodePortManagerTests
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

            public void Send() =>
                NewTimecodeValueArrived?.Invoke(this, new TimecodeInputEventArgs(new Timecode(CFrameRate.DefaultFrameRate, 1, 2, 3, 4)));
        }

        [Fact]
        public void FirstPortBecomesCurrentAndItsTimecodeIsPassedOn()
        {
            var manager = new TimecodePortManager();
            var port = new Port(manager.RequestNewPortUid());
            var received = new List<TimecodeInputEventArgs>();
            manager.TimecodeChangedEvent += (s, e) => received.Add(e);

            manager.Add(port);
            port.Send();

            Assert.Equal(port.TimecodePortUid, manager.CurrentSource.PortId);
            Assert.Single(received);
            Assert.True(manager.ValidTimecodeReceivedFromCurrentPort);
        }

        [Fact]
        public void RemovingTheCurrentPortHandsOverAndSilencesIt()
        {
            var manager = new TimecodePortManager();
            var first = new Port(1);
            var second = new Port(2);
            manager.Add(first);
            manager.Add(second);
            int received = 0;
            manager.TimecodeChangedEvent += (s, e) => received++;

            manager.Remove(1);
            first.Send();

            Assert.Equal(2, manager.CurrentSource.PortId);
            Assert.Equal(0, received);
        }

        [Fact]
        public void InputActionListenersFollowTheCurrentPort()
        {
            var manager = new TimecodePortManager();
            int heard = 0;
            manager.AttachInputActionListener((s, e) => heard++);
            var first = new Port(1);
            var second = new Port(2);
            manager.Add(first);
            manager.Add(second, makeCurrent: true);

            first.Send();
            second.Send();

            Assert.Equal(1, heard);
        }

        [Fact]
        public void PortWithAUidInUseIsRefused()
        {
            var manager = new TimecodePortManager();
            manager.Add(new Port(7));
            var duplicate = new Port(7);
            int received = 0;
            manager.TimecodeChangedEvent += (s, e) => received++;

            manager.Add(duplicate, makeCurrent: true);
            duplicate.Send();

            Assert.Single(manager.GetAllValidSources());
            Assert.Equal(0, received);
        }
    }
}
