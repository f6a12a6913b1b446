/*
 * Presents an ipMIDI port as a timecode source that offers only the External source. The
 * constructor registers with the TimecodePortManager singleton under a fresh uid and subscribes to
 * its own MtcHandler. TrySetIpMidiPort hands that handler to an IpMidiPort configured in Timecode
 * mode, so incoming frames reach OnMtcFrameReceived, which updates the stored frame rate and
 * locate flag, raises change events and then publishes the frame.
 */
using PRIRORA.MidiUtilsLib;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.IpMidi.MidiTimecode
{
    public class IpMidiTimecodePort : ITimecodePort
    {
        private const MidiPortMode PortMode = MidiPortMode.Timecode;
        #region Fields

        /// <summary>
        /// The only path by which frames arrive; the same handler is handed to each port this
        /// object configures.
        /// </summary>
        private readonly MtcHandler _mtcHandler;

        private readonly TimecodePortManager _timecodePortManager;
        private readonly string _timecodePortName = "ipMIDI";
        private readonly int _timecodePortUid;

        private CFrameRate _currentFrameRate;
        private TimecodeSourceNames _currentSource;
        private IpMidiPort _ipMidiPort;
        private bool _lastTimecodeWasMmcLocate;

        #endregion


        /// <summary>
        /// Setting CurrentSource raises TimecodeSourceChanged, but no handler can be attached yet,
        /// so nothing is notified. The uid is requested before Add, so the manager sees it already
        /// set.
        /// </summary>
        public IpMidiTimecodePort()
        {
            CurrentSource = TimecodeSourceNames.External;
            CurrentFrameRate = CFrameRate.DefaultFrameRate;
            _timecodePortManager = Singleton<TimecodePortManager>.Instance;
            _timecodePortUid = _timecodePortManager.RequestNewPortUid();
            _timecodePortManager.Add(this, false);

            _mtcHandler = new MtcHandler();
            _mtcHandler.FrameReceived += OnMtcFrameReceived;
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IpMidiTimecodePort");
        #region ITimecodePort

        public int TimecodePortUid
        {
            get { return _timecodePortUid; }
        }

        public string TimecodePortName
        {
            get { return _timecodePortName; }
        }

        public CFrameRate CurrentFrameRate
        {
            get { return _currentFrameRate; }
            private set { _currentFrameRate = value; }
        }

        public TimecodeSource TimecodeSource
        {
            get { return new TimecodeSource(TimecodePortUid, TimecodePortName, CurrentSource); }
        }

        public bool LastTimecodeWasMmcLocate
        {
            get { return _lastTimecodeWasMmcLocate; }
            private set { _lastTimecodeWasMmcLocate = value; }
        }

        #endregion

        #region Events

        public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;
        public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived;
        public event EventHandler<CFrameRate> FrameRateChanged;
        public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged;
        public event EventHandler<BoolValueEventArgs> LastTimecodeWasMmcLocateChanged;

        #endregion

        #region ITimecodePort

        /// <summary>
        /// Null is rejected and traced; any other rate, even the one already held, is stored and
        /// FrameRateChanged is raised.
        /// </summary>
        public bool TrySetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "TrySetFrameRate: No FrameRate value available");
                return false;
            }
            CurrentFrameRate = frameRate;
            RaiseFrameRateChanged();
            return true;
        }

        public bool TrySetIpMidiPort(int portNumber)
        {
            // Any port already held is released before the new one is looked up.
            if (_ipMidiPort != null)
                TryReleaseIpMidiPort();

            var port = Singleton<IpMidiManager>.Instance.GetIpMidiPort(portNumber);
            PriroraAssert.Assert(port != null);
            // The port is stored only when it accepts Timecode mode with this handler; otherwise
            // false is returned.
            if (port.TryConfigurePort(MidiPortMode.Timecode, _mtcHandler))
            {
                _ipMidiPort = port;
                return true;
            }
            return false;
        }

        public bool TryReleaseIpMidiPort()
        {
            // With no port held there is nothing to reset, so repeated calls succeed.
            if (_ipMidiPort == null)
                return true;
            // If the reset fails the reference is kept, so the release can be tried again.
            if (_ipMidiPort.TryResetPort(MidiPortMode.Timecode))
            {
                _ipMidiPort = null;
                return true;
            }
            return false;
        }

        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Falls back to FrameRateUnknown when no rate is held.
            if (CurrentFrameRate != null)
                return CurrentFrameRate.ToEnum();
            return eFrameRate.FrameRateUnknown;
        }

        #endregion

        public TimecodeSourceNames ValidSources
        {
            get { return TimecodeSourceNames.External; }
        }

        public TimecodeSourceNames CurrentSource
        {
            get { return _currentSource; }
            // TimecodeSourceChanged is raised on every assignment, even when the value is
            // unchanged.
            set
            {
                _currentSource = value;
                RaiseTimecodeSourceChanged();
            }
        }

        private void OnMtcFrameReceived(object sender, TimecodeAndFrameRateEventArgs e)
        {
            // The null check guards the Equals call. The rate change is announced before the
            // timecode events below, so subscribers already hold the new rate when the frame
            // arrives. For example, if the first frame's rate differs from the default,
            // FrameRateChanged fires once, and later frames at that rate skip this block.
            if (CurrentFrameRate == null || !CurrentFrameRate.Equals(e.FrameRate))
            {
                CurrentFrameRate = e.FrameRate;
                RaiseFrameRateChanged();
            }

            // Only changes of the locate flag are traced and raised, so a run of locate frames
            // produces a single event.
            if (e.IsPositionalLocate != LastTimecodeWasMmcLocate)
            {
                LastTimecodeWasMmcLocate = e.IsPositionalLocate;
                Trace.TraceEvent(TraceEventType.Information, 0, "LastTimecodeWasMmcLocateChanged: {0}", LastTimecodeWasMmcLocate);
                var eh = LastTimecodeWasMmcLocateChanged;
                eh?.Invoke(this, 
                    LastTimecodeWasMmcLocate ? BoolValueEventArgs.True : BoolValueEventArgs.False);
            }

            // Each frame is published twice: first with its frame rate as a TimeFromTimecode, then
            // as the bare timecode.
            var handler = NewTimecodeValueWithFrameRateArrived;
            handler?.Invoke(this, new TimecodeValueEventArgs(new TimeFromTimecode(e.FrameRate, e.Timecode)));

            var eventHandler = NewTimecodeValueArrived;
            eventHandler?.Invoke(this, new TimecodeInputEventArgs(e.Timecode));
        }

        private void RaiseTimecodeSourceChanged()
        {
            var eventHandler = TimecodeSourceChanged;
            var source = new TimecodeSource(TimecodePortUid, TimecodePortName, CurrentSource);
            eventHandler?.Invoke(this, new TimecodeSourceValueEventArgs(source));
        }
        private void RaiseFrameRateChanged()
        {
            var eventHandler = FrameRateChanged;
            eventHandler?.Invoke(this, CurrentFrameRate);
        }
    }
}
