using System;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Linq;

namespace SyncCardAdapter
{
    /// <summary>
    /// Port for receiving timecode from the sync card.
    /// </summary>
    internal class TimecodePort
        : ITimecodePort
    {
        /// <summary>
        /// Initializes a new instance of the class with the given name and adapter.
        /// </summary>
        public TimecodePort(string name,
            PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            // Get a new UID for the port.
            this.portUid =
                Singleton<TimecodePortManager>.Instance.RequestNewPortUid();

            // Store args for later use.
            this.portName = name;
            this.adapter = adapter;

            // The port starts on the default source; the card is not told of it here, so the two
            // agree only if the card also starts there.
            this.currentSource = SyncCardConstants.DefaultTimecodeSource;
            // Folds the supported rates into one flag set, starting from None so an empty list
            // yields None and every source then refuses rate changes.
            this.internalFrameRates = SyncCardConstants.SupportedInternalFrameRates
                .Aggregate<eFrameRate, eFrameRate>(eFrameRate.FrameRateUnknown, (all, rate) => all | rate);
            // Registration happens last so the manager never sees a port with unset fields.
            this.validSources = SyncCardConstants.SupportedSourceNames;

            // Register the port with the manager.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        #region TraceSource

        /// <summary>
        /// A trace source for the class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SyncCardAdaptor.TimecodePort");

        #endregion

        #region ITimecodePort

        /// <summary>
        /// Gets the UID for this port.
        /// </summary>
        public int TimecodePortUid
        {
            get
            {
                return portUid;
            }
        }

        /// <summary>
        /// Gets the name of this port.
        /// </summary>
        public string TimecodePortName
        {
            get
            {
                return portName;
            }
        }

        /// <summary>
        /// Gets the current timecode frame rate.
        /// </summary>
        public CFrameRate CurrentFrameRate
        {
            get
            {
                return currentFrameRate;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the most recent received timecode
        /// value was from an MMC MTC Locate message.
        /// </summary>
        public bool LastTimecodeWasMmcLocate
        {
            get
            {
                return lastTimecodeWasMmcLocate;
            }
        }

        /// <summary>
        /// Attempts to set the current timecode frame rate.
        /// </summary>
        /// <remarks>
        /// <para>Note that not all frame rates are available for some sources.
        /// In these cases the attempted setting is ignored.
        /// </para>
        /// </remarks>
        /// <returns><c>true</c> if timecode rate could be set, else <c>false</c></returns>
        public bool TrySetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TrySetFrameRate: No FrameRate value available");
                return false;
            }

            // Only the SyncIO source reports rates here; any other source returns None and ends
            // the attempt.
            var validFormats = FrameRatesAvailableInCurrentSource();
            if (validFormats == eFrameRate.FrameRateUnknown)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "TrySetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }

            var rate = frameRate.ToEnum();

            // A value combining several flags, for example two rates together, cannot be sent to
            // the card as one rate.
            if (!eFrameRateHelper.HasSingleValue(rate))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TrySetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }

            if (!eFrameRateHelper.HasValue(validFormats, rate))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "TrySetFrameRate: FrameRate requested not available in current source");
                return false;
            }

            // A missing sync card gives false rather than an exception.
            if (!(adapter.SyncCard?.SendFrameRate(rate) ?? false))
            {
                return false;
            }

            // The rate is stored and FrameRateChanged raised only once the card accepts it.
            currentFrameRate = frameRate;
            FrameRateChanged?.Invoke(this, frameRate);
            return true;
        }

        /// <summary>
        /// Event that fires when a new timecode value has been received on this port.
        /// </summary>
        public event EventHandler<TimecodeInputEventArgs>
            NewTimecodeValueArrived;

        /// <summary>
        /// Event that fires when a new timecode value has been received on this port.
        /// </summary>
        /// <remarks>
        /// <para>The arguments for this event consist of a new timecode value and its
        /// current frame rate.</para>
        /// </remarks>
        public event EventHandler<TimecodeValueEventArgs>
            NewTimecodeValueWithFrameRateArrived;

        /// <summary>
        /// Event that fires when a new timecode frame rate is detected on this port.
        /// </summary>
        public event EventHandler<CFrameRate> FrameRateChanged;

        /// <summary>
        /// Event that fires when a new timecode source is set on this port.
        /// </summary>
        public event EventHandler<TimecodeSourceValueEventArgs>
            TimecodeSourceChanged;

        /// <summary>
        /// Event that fires when a new timecode type is detected on this port.
        /// </summary>
        public event EventHandler<BoolValueEventArgs>
            LastTimecodeWasMmcLocateChanged;

        /// <summary>
        /// Returns an appropriate combination of flags for frame rates
        /// available in the current timecode source.
        /// </summary>
        /// <returns>Returns a flag for each frame rate available for
        /// the timecode port in its current timecode source.</returns>
        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Outside SyncIO the rate follows the incoming signal, so no rate may be chosen.
            if (CurrentSource != TimecodeSourceNames.Internal)
            {
                return eFrameRate.FrameRateUnknown;
            }
            return internalFrameRates;
        }

        /// <summary>
        /// Returns the supported timecode sources for the port.
        /// </summary>
        public TimecodeSourceNames ValidSources
        {
            get
            {
                return validSources;
            }
        }

        /// <summary>
        /// Gets/sets the timecode source that the port is using.
        /// </summary>
        public TimecodeSourceNames CurrentSource
        {
            get
            {
                return currentSource;
            }
            set
            {
                // The field changes only after the card accepts the source, so a failed send
                // leaves the old source in place and raises no event.
                if (SetSource(value))
                {
                    currentSource = value;
                    // ValidFrameRates is read after the field is updated, so it reflects the new
                    // source.
                    var timecodeSource = new TimecodeSource(TimecodePortUid, TimecodePortName, currentSource);
                    var args = new TimecodeSourceValueEventArgs(timecodeSource)
                    {
                        ValidFrameRates = FrameRatesAvailableInCurrentSource(),
                    };
                    TimecodeSourceChanged?.Invoke(this, args);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "CurrentSource: Failed to set timecode source.");
                }
            }
        }

        private bool SetSource(TimecodeSourceNames source)
        {
            // Checked against the constant list, not the validSources field, although both come
            // from the same constant.
            if (!TimecodeSourceNamesHelper.ValidSourceToSet(source, SyncCardConstants.SupportedSourceNames))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"SetSource: Invalid source to set [{source}]");
                return false;
            }

            return adapter.SyncCard?.SendTimecodeSource(source) ?? false;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Event handler for when new timecode data arrives from the sync card.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The timecode data.</param>
        public void OnTimecodeDataArrived(object sender, TimecodeDataEventArgs e)
        {
            // Repeated values are dropped before the rate check, so a rate change arriving with an
            // unchanged timecode is not seen until the next new value.
            if (e.Timecode == lastTimecode)
            {
                return;
            }

            // Check for new frame rate and publish event.
            if (e.FrameRate != currentFrameRate)
            {
                currentFrameRate = e.FrameRate;
                FrameRateChanged?.Invoke(this, currentFrameRate);
            }

            // Listeners and lastTimecode get a copy, so later changes by the sender to its own
            // object do not affect them.
            Timecode value = (Timecode)e.Timecode.Clone();

            // The frame-rate event is raised before the plain one, and lastTimecode is updated
            // only after both, so a handler that throws leaves the value to be treated as new next
            // time.
            NewTimecodeValueWithFrameRateArrived?.Invoke(this,
                new TimecodeValueEventArgs(
                    new TimeFromTimecode(e.FrameRate, value)));

            NewTimecodeValueArrived?.Invoke(this, new TimecodeInputEventArgs(value));

            lastTimecode = value;
        }

        #endregion

        /// <summary>
        /// Write out debug information for the port.
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine(String.Format("{0}Port UID: {1}", preamble, TimecodePortUid));
            Console.WriteLine(preamble + "Port name: \"" + TimecodePortName + "\"");
            Console.WriteLine(String.Format("{0}Current frame rate: {1}", preamble, currentFrameRate));
            Console.WriteLine(String.Format("{0}Current timecode source: {1}", preamble, this.currentSource));
            Console.WriteLine(String.Format("{0}Valid timecode sources: [{1}]", preamble, ValidSources));
            Console.WriteLine(String.Format("{0}Frame rates supported by internal source: [{1}]", preamble, internalFrameRates));
            Console.WriteLine($"{preamble}Last timecode value received: {(lastTimecode?.ToString() ?? "Nothing received")}");
        }

        /// <summary>
        /// The uid that identifies the port amongst all ports, of the given type or otherwise.
        /// </summary>
        private readonly int portUid;

        /// <summary>
        /// The name of the port.
        /// </summary>
        private readonly string portName;

        /// <summary>
        /// <c>true</c> if the last timecode received was an MMC locate.
        /// </summary>
        private readonly bool lastTimecodeWasMmcLocate;

        /// <summary>
        /// The timecode source being used.
        /// </summary>
        private TimecodeSourceNames currentSource;

        /// <summary>
        /// The current frame rate.
        /// </summary>
        private CFrameRate currentFrameRate = CFrameRate.DefaultFrameRate;

        /// <summary>
        /// The last timecode value received.
        /// </summary>
        private Timecode lastTimecode = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

        /// <summary>
        /// Frame rates supported by the internal source.
        /// </summary>
        private readonly eFrameRate internalFrameRates;

        /// <summary>
        /// The adapter that owns the sync card used to send sources and frame rates.
        /// </summary>
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;

        /// <summary>
        /// List of supported timecode source names
        /// </summary>
        private readonly TimecodeSourceNames validSources;
    }
}
