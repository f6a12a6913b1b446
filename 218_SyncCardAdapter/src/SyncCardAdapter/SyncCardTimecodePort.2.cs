using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    /// <summary>
    /// Implements a timecode port with support for sub-frame synching.
    /// </summary>
    internal class SyncCardTimecodePort : ITimecodePort
    {

        #region Constructor

        /// <summary>
        /// Initialises new instance of TimecodeSource Port with the specified name.
        /// </summary>
        /// <param name="portName">Name for this port.</param>
        /// <param name="adapter">Sync card adapter the port belongs to.</param>
        public SyncCardTimecodePort(string portName, PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
        {
            portUid = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            this.portName = portName;
            this.adapter = adapter;
            currentSource = SyncCardConstants.DefaultTimecodeSource;

            // Ors every supported internal rate into one flag set, starting from Unknown; with no
            // supported rates the result stays Unknown.
            internalFrameRates = SyncCardConstants.SupportedInternalFrameRates.Aggregate(
                eFrameRate.Unknown, (rates, rate) => rates | rate);

            validSources = SyncCardConstants.SupportedSourceNames;

            // Registers the port only after its fields are set, so the manager never sees a
            // half-built port.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        #endregion // Constructor

        #region Private Methods

        /// <summary>
        /// Sets the current source in this port to match the specified source.
        /// </summary>
        /// <param name="source">Sets the source to this one.</param>
        /// <returns>True if current source was set to given source,
        /// False otherwise.</returns>
        private bool SetSource(TimecodeSourceNames source)
        {
            // Rejects sources outside the supported set before anything is sent to the card.
            if (!TimecodeSourceNamesHelper.ValidSourceToSet(source, SyncCardConstants.SupportedSourceNames))
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                    string.Format("SetSource: Invalid source to set [{0}]", source));
                return false;
            }

            // With no card attached this returns false, and the CurrentSource setter then keeps
            // the old source.
            return adapter.SyncCard?.SendTimecodeSource(source) ?? false;
        }
        #endregion // Private Methods

        #region Private Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardAdaptor.TimecodePort");

        private readonly int portUid;
        private readonly string portName;
        /// <summary>
        /// Never assigned in the shown code, so it keeps its default of false.
        /// </summary>
        private readonly bool lastTimecodeWasMmcLocate;

        /// <summary>
        /// Timecode source for this port.
        /// </summary>
        private TimecodeSourceNames currentSource;

        /// <summary>
        /// Frame rate for this port
        /// </summary>
        private CFrameRate currentFrameRate = CFrameRate.DefaultFrameRate;

        /// <summary>
        /// Timecodes supported by the internal source.
        /// </summary>
        private readonly eFrameRate internalFrameRates;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter;

        /// <summary>
        /// Last timecode value that was received from this port.
        /// </summary>
        private Timecode lastTimecode = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

        /// <summary>
        /// The valid sources of this port.
        /// </summary>
        private readonly TimecodeSourceNames validSources;

        #endregion // Private Fields

        #region TimecodeSource Port Members

        /// <summary>
        /// Gets the unique identification number for this port.
        /// </summary>
        public int TimecodePortUid
        {
            get { return portUid; }
        }

        /// <summary>
        /// Gets the name for this port.
        /// </summary>
        public string TimecodePortName
        {
            get { return portName; }
        }

        /// <summary>
        /// Gets the current frame rate for this port.
        /// </summary>
        public CFrameRate CurrentFrameRate
        {
            get { return currentFrameRate; }
        }

        /// <summary>
        /// Gets whether the previous timecode value was a MMC Locate.
        /// </summary>
        public bool LastTimecodeWasMmcLocate
        {
            get
            {
                return lastTimecodeWasMmcLocate;
            }
        }

        /// <summary>
        /// Attempts to set the frame rate for this port.
        /// </summary>
        /// <param name="frameRate">New frame rate to set.</param>
        /// <returns>True if frame rate was able to be set, False otherwise.</returns>
        public bool TrySetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                    "TrySetFrameRate: No FrameRate value available");
                return false;
            }

            // Only the internal source allows a rate choice; any other source gives Unknown and
            // the request stops here.
            var availableRates = FrameRatesAvailableInCurrentSource();
            if (availableRates == eFrameRate.Unknown)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0,
                    "TrySetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }

            eFrameRate requestedRate = frameRate.ToEnum();
            // A CFrameRate whose flag form holds several rates is refused, because the card takes
            // one rate.
            if (!eFrameRateHelper.HasSingleValue(requestedRate))
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                    "TrySetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }

            // The requested flag has to be one of the internal rates gathered in the constructor.
            if (!eFrameRateHelper.HasValue(availableRates, requestedRate))
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0,
                    "TrySetFrameRate: FrameRate requested not available in current source");
                return false;
            }

            // Returns false when no card is attached.
            if (!(adapter.SyncCard?.SendFrameRate(requestedRate) ?? false))
            {
                return false;
            }

            // The rate is stored and FrameRateChanged raised only once the card accepts it.
            currentFrameRate = frameRate;
            FrameRateChanged?.Invoke(this, frameRate);
            return true;
        }
        /// <summary>
        /// Occurs when this port receives a new timecode value.
        /// </summary>
        public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived;

        /// <summary>
        /// Occurs when this port receives a new timecode value with frame rate information.
        /// </summary>
        public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived;

        /// <summary>
        /// Occurs when frame rate has changed.
        /// </summary>
        public event EventHandler<CFrameRate> FrameRateChanged;

        /// <summary>
        /// Occurs when source has changed.
        /// </summary>
        public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged;

        /// <summary>
        /// Event fired when the LastTimecodeWasMmcLocate value changes.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> LastTimecodeWasMmcLocateChanged;

        /// <summary>
        /// Gets all possible timecode frame rates that the user is allowed to select
        /// when the current source is set to internal.
        /// Returns Unknown when the current source does not allow the user to select
        /// a frame rate.
        /// </summary>
        /// <returns>All possible frame rates that can be selected.</returns>
        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Reads through the property, so the answer always follows the source last set with
            // success.
            if (CurrentSource != TimecodeSourceNames.Internal)
            {
                return eFrameRate.Unknown;
            }

            return internalFrameRates;
        }

        /// <summary>
        /// Gets the valid list of sources for this port.
        /// </summary>
        public TimecodeSourceNames ValidSources
        {
            get { return validSources; }
        }

        /// <summary>
        /// Gets or sets the current source in use by this port.
        /// </summary>
        public TimecodeSourceNames CurrentSource
        {
            get
            {
                return currentSource;
            }
            set
            {
                // The stored source changes only after the card accepts it, so a failed send
                // leaves currentSource and subscribers as they were.
                bool operationResult = SetSource(value);
                if (!operationResult)
                {
                    ((TraceSource)trace).TraceEvent(TraceEventType.Warning, 0,
                        "CurrentSource: Failed to set timecode source.");
                    return;
                }

                currentSource = value;
                var argument
                    = new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid, TimecodePortName, currentSource))
                      {
                          ValidFrameRates = FrameRatesAvailableInCurrentSource()
                      };

                TimecodeSourceChanged?.Invoke(this, argument);
            }
        }

        /// <summary>
        /// Raises NewTimecodeValueWithFrameRateArrived and NewTimecodeValueArrived
        /// events with new timecode value.
        /// </summary>
        /// <param name="sender">The object which fired the event.</param>
        /// <param name="args">The timecode value and frame rate arguments.</param>
        public void OnTimecodeDataReceived(object sender, TimecodeDataEventArgs args)
        {
            // Repeated values are dropped, so subscribers only get changes; the first event comes
            // when a value differs from the zero timecode set at start.
            if (args.Timecode == lastTimecode)
            {
                // The timecode has not changed
                return;
            }

            // The card's frame rate overrides the port's, so FrameRateChanged also fires for
            // changes that come from the source.
            if (args.FrameRate != currentFrameRate)
            {
                currentFrameRate = args.FrameRate;
                FrameRateChanged?.Invoke(this, currentFrameRate);
            }

            // Works on a copy so later changes to the incoming args cannot change the stored value
            // or what subscribers were given.
            Timecode timecode = (Timecode)args.Timecode.Clone();

            NewTimecodeValueWithFrameRateArrived?.Invoke(this, new TimecodeValueEventArgs(
                new TimeFromTimecode(args.FrameRate, timecode)));

            NewTimecodeValueArrived?.Invoke(this, new TimecodeInputEventArgs(timecode));

            // Stored after both events are raised, so an exception in a handler leaves the value
            // unrecorded and the next delivery of it is not skipped.
            lastTimecode = timecode;
        }

        /// <summary>
        /// Prints the state of the port to the console.
        /// </summary>
        /// <param name="prefix">Prepended to each line.</param>
        public void PrintState(string prefix)
        {
            Console.WriteLine("{0}Port UID: {1}", prefix, TimecodePortUid);
            Console.WriteLine(prefix + "Port name: \"" + TimecodePortName + "\"");
            Console.WriteLine("{0}Current frame rate: {1}", prefix, currentFrameRate);
            Console.WriteLine("{0}Current timecode source: {1}", prefix, currentSource);
            Console.WriteLine("{0}Valid timecode sources: [{1}]", prefix, ValidSources);
            Console.WriteLine("{0}Frame rates supported by internal source: [{1}]", prefix, internalFrameRates);
            // lastTimecode starts as a zero timecode, so the fallback text only shows if it
            // becomes null.
            Console.WriteLine(prefix + "Last timecode value received: " + (lastTimecode?.ToString() ?? "Nothing received"));
        }

        /// <summary>
        /// Dispatches LastTimecodeWasMmcLocateChanged events to clients.
        /// </summary>
        /// <param name="args">The new LastTimecodeWasMmcLocate boolean value.</param>
        private void OnLastTimecodeWasMmcLocateChanged(BoolValueEventArgs args)
        {
            LastTimecodeWasMmcLocateChanged?.Invoke(this, args);
        }
        #endregion // TimecodeSource Port Members
    }
}
