/*
 * Represents one timecode port backed by the device and registered with the TimecodePortManager
 * singleton. The constructor takes the supported sources, internal frame rates and default source
 * from the options object. The source and frame rate setters write device config through the
 * methods in the other parts and change state only when the write succeeds. Listeners attach
 * through paired methods that skip null and duplicate handlers, and the private events they fill
 * are raised here and by the reply handlers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

#endregion

namespace SyncCard
{
    public sealed partial class PaneTreeStubLoader : ITimecodePort
    {
        /// <summary>
        /// All supported internal rates ORed into one flags value; reported as the allowed rates
        /// while the source is Internal.
        /// </summary>
        private readonly eFrameRate filterInitialized;
        /// <summary>
        /// Count of consecutive two-frame corrections made by RebuildConfig, capped at 25.
        /// </summary>
        private int handlerCollection;
        /// <summary>
        /// Current timecode source; it starts as the options' default without being written to the
        /// device.
        /// </summary>
        private TimecodeSourceNames urlList;
        /// <summary>
        /// Last distinct timecode received; each new reply is compared against it, and it is
        /// exposed as ExtractQueue.
        /// </summary>
        private Timecode uriToken=new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");
        private readonly SeverityTraceSource nodePosition;
        private readonly PaneOptionsRegistryTree userData;
        /// <summary>
        /// Port id issued by TimecodePortManager and exposed as TimecodePortUid.
        /// </summary>
        private readonly int colorList;
        private readonly TimecodeSourceNames nextFont;
        /// <summary>
        /// Supported internal rates in options order. SetFrameRate sends a rate's position in this
        /// list, so the order matters.
        /// </summary>
        private readonly List<eFrameRate> syncObjectInitialized;
        /// <summary>
        /// Rate in effect until a reply or SetFrameRate changes it.
        /// </summary>
        private CFrameRate wrapperLength=new CFrameRate(eFrameRate.F2997NonDrop);

        /// <summary>
        /// Takes the uid first and calls Add last, once every field has been set. With an empty
        /// rate list the Aggregate seed gives None, so SetFrameRate then always fails.
        /// </summary>
        public PaneTreeStubLoader(SeverityTraceSource urlList, ProjectOptionsStubLoader cancelInitialized,
            PaneOptionsRegistryTree parentVersion)
        {
            colorList = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            nodePosition = urlList;
            userData = parentVersion;

            nextFont = cancelInitialized.SupportedSourceNames;
            syncObjectInitialized = cancelInitialized.SupportedInternalFrameRates.ToList();
            this.urlList = cancelInitialized.DefaultSourceName;

            filterInitialized = syncObjectInitialized.Aggregate(eFrameRate.None, (rates, rate) => rates|rate);

            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        public CFrameRate CurrentFrameRate
        {
            get { return wrapperLength; }
            // Setting an equal value does nothing; a different one is stored and frameChanged is
            // raised with it.
            private set
            {
                if (value != wrapperLength)
                {
                    wrapperLength = value;

                    if (frameChanged != null)
                        frameChanged(this, value);
                }
            }
        }

        /// <summary>
        /// Checks, in order, that a rate is given, the current source allows changes, the rate is a
        /// single flag and it is among the allowed rates. It then writes the rate's list index to
        /// the device and updates CurrentFrameRate only if that write succeeds. Example: with
        /// supported rates [A, B, C], asking for B sends index 1.
        /// </summary>
        public bool SetFrameRate(CFrameRate frameRate)
        {
            if (frameRate == null)
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: No FrameRate value available");
                return false;
            }

            var validFrameRates = FrameRatesAvailableInCurrentSource();
            if (validFrameRates == eFrameRate.None)
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }

            var urlList = frameRate.ToEnum();
            if(!urlList.HasSingleValue())
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }

            if(!validFrameRates.HasValue(urlList))
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: FrameRate requested not available in current source");
                return false;
            }

            var cancelInitialized = syncObjectInitialized.FindIndex(rate => rate == urlList);
            if (!DetachDrive((StoreHelperRegistryTree) cancelInitialized))
            {
                nodePosition.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: Failed to set Generator Standard field in EEPROM");
                return false;
            }
            
            CurrentFrameRate = frameRate;
            return true;
        }

        public int TimecodePortUid
        {
            get { return colorList; }
        }

        public string TimecodePortName
        {
            get { return "Internal"; }
        }

        /// <summary>
        /// Adds the handler only if it is not already subscribed, so attaching twice still delivers
        /// each event once.
        /// </summary>
        public void AttachInputHandler(EventHandler<TimecodeInputEventArgs> handle)
        {
            if (handle == null) return;

            if (tcRecv == null || !tcRecv.GetInvocationList().Contains(handle))
                tcRecv += handle;
        }

        /// <summary>
        /// Removing a handler that was never added leaves the event unchanged.
        /// </summary>
        public void DetachInputHandler(EventHandler<TimecodeInputEventArgs> handle)
        {
            if (handle != null)
                tcRecv -= handle;
        }

        public void AttachTimecodeChanged(TimecodeChangedListener handle)
        {
            if (handle == null) return;

            if (tcChanged == null || !tcChanged.GetInvocationList().Contains(handle))
                tcChanged += handle;
        }

        public void DetachTimecodeChanged(TimecodeChangedListener handle)
        {
            if (handle != null)
                tcChanged -= handle;
        }

        public void AttachFrameRateChanged(FrameRateChangedListener handle)
        {
            if (handle == null) return;

            if (frameChanged == null || !frameChanged.GetInvocationList().Contains(handle))
            {
                frameChanged += handle;
                // A new listener gets the current rate right away rather than waiting for the next
                // change.
                handle(this, CurrentFrameRate);
            }
        }

        public void DetachFrameRateChanged(FrameRateChangedListener handle)
        {
            if (handle == null || frameChanged == null || !frameChanged.GetInvocationList().Contains(handle)) return;
            frameChanged -= handle;
        }

        public void AttachSourceChanged(TimecodeSourceChangedListener handle)
        {
            if (handle == null || (sourceChanged != null && sourceChanged.GetInvocationList().Contains(handle))) return;
            sourceChanged += handle;
        }

        public void DetachSourceChanged(TimecodeSourceChangedListener handle)
        {
            if (handle == null || sourceChanged == null || !sourceChanged.GetInvocationList().Contains(handle)) return;
            sourceChanged -= handle;
        }

        /// <summary>
        /// Any source other than Internal reports no adjustable rates.
        /// </summary>
        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            if (CurrentSource != TimecodeSourceNames.Internal) return eFrameRate.None;

            return filterInitialized;
        }

        public TimecodeSourceNames ValidSources { get { return nextFont; } }

        public TimecodeSourceNames CurrentSource
        {
            get { return urlList; }
            // An equal value does nothing. A new value is first written to the device by
            // ResolveDirectory. On failure the field and listeners are left as they were; on
            // success sourceChanged carries the new source with its allowed rates.
            set
            {
                if (value != urlList)
                {
                    if (! ResolveDirectory(value))
                    {
                        nodePosition.TraceEvent(TraceEventType.Warning, 0, "CurrentSource: failed to set timecode source to '{0}'.", value);
                        return;
                    }

                    urlList = value;
                    if (sourceChanged != null)
                        sourceChanged(this, new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid,TimecodePortName, urlList)){ValidFrameRates = FrameRatesAvailableInCurrentSource()});
                }
            }
        }

        /// <summary>
        /// Returns the stored instance itself; RebuildConfig replaces it with a fresh clone rather
        /// than changing it.
        /// </summary>
        public Timecode ExtractQueue { get { return uriToken; } }

        public IEnumerable<eFrameRate> CloneServer { get { return syncObjectInitialized; } }

        /// <summary>
        /// Backing events for the Attach and Detach methods, raised here and in the reply handlers.
        /// </summary>
        private event EventHandler<TimecodeInputEventArgs> tcRecv;
        private event TimecodeChangedListener tcChanged;
        private event FrameRateChangedListener frameChanged;
        private event TimecodeSourceChangedListener sourceChanged;
    }
}
