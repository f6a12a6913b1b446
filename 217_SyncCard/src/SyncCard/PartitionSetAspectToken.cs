/*
 * Acts as a timecode port for a card reached through a TextFileProviderAspectToken: it builds
 * small packets to write configuration fields and commands, asks for reader and generator
 * positions, and turns incoming packets into events. The timecode source and frame rate are cached
 * in fields and change only after the card write succeeds, and a frame rate can be set only while
 * the source is Auto. The internal packet methods decode a StreamTreeAspectToken, release it with
 * StreamTreeAspectToken.UncheckEmulator on every path and raise their event. Listeners register
 * through Attach/Detach pairs that skip duplicates, and the constructor adds the instance to the
 * TimecodePortManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{

    /// <summary>
    /// Sealed port whose events are held privately and reached through the Attach/Detach methods,
    /// apart from the public packet events declared further down.
    /// </summary>
    sealed class PartitionSetAspectToken : ITimecodePort
    {
        /// <summary>
        /// Mask of the four sources this port accepts; AttachRegistry rejects any source outside
        /// it.
        /// </summary>
        const TimecodeSourceNames propStoreLength = TimecodeSourceNames.Internal | TimecodeSourceNames.RefIn |
                                                    TimecodeSourceNames.VITC | TimecodeSourceNames.Auto;

        /// <summary>
        /// The order of this list matters: SetFrameRate sends a rate's index here as the card
        /// value, so RATE_2997DF goes as 0 and RATE_25 as 3.
        /// </summary>
        static readonly List<eFrameRate> firstHandler = new List<eFrameRate>
                                                  {
                                                      eFrameRate.RATE_2997DF
                                                      , eFrameRate.RATE_2997
                                                      , eFrameRate.RATE_30
                                                      , eFrameRate.RATE_25
                                                  };

        /// <summary>
        /// Union of every rate in firstHandler, built by OR-ing onto NONE. It must stay below
        /// firstHandler, because static initializers run in textual order and firstHandler would
        /// still be null if this came first.
        /// </summary>
        static readonly eFrameRate currentCaption = firstHandler.Aggregate(eFrameRate.NONE, (queryID, activeFont) => queryID | activeFont);

        /// <summary>
        /// Counts how many packets in a row DeployReference has pulled back by one frame; it resets
        /// to 0 on any packet that does not qualify.
        /// </summary>
        int dataEnabled;
        /// <summary>
        /// Backing field for CurrentSource. It starts at the enum default, so setting CurrentSource
        /// to that value does nothing and writes nothing to the card.
        /// </summary>
        TimecodeSourceNames queryID;

        /// <summary>
        /// Last timecode reported to listeners, which DeployReference compares against to suppress
        /// repeats.
        /// </summary>
        Timecode categoryLength = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");
        /// <summary>
        /// Cached frame rate, starting at 29.97 drop frame. Incoming timecode packets overwrite it,
        /// and it is used to decode positions and to build outgoing timecodes.
        /// </summary>
        CFrameRate childSession = new CFrameRate(eFrameRate.RATE_2997DF);
        readonly SeverityTraceSource syncObjectSet;
        readonly int logToken;
        /// <summary>
        /// Transport used for every outgoing packet, whether as a plain send (ShowConfig,
        /// DisposeBitmap) or as a request that waits for a reply (IncreaseNode).
        /// </summary>
        readonly TextFileProviderAspectToken lockMap;

        /// <summary>
        /// The uid is requested before Add so that the port already has its TimecodePortUid when
        /// the manager registers it.
        /// </summary>
        public PartitionSetAspectToken(SeverityTraceSource queryID, TextFileProviderAspectToken activeFont)
        {
            logToken = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            syncObjectSet = queryID;
            lockMap = activeFont;
            // Registers this instance with the manager once all fields are set; the meaning of the
            // false argument depends on TimecodePortManager.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        /// <summary>
        /// Frame rate read by the decode paths; only SetFrameRate and DeployReference change it.
        /// </summary>
        public CFrameRate CurrentFrameRate
        {
            get
            {
                return childSession;
            }
            private set
            {
                // Returning early on an equal value keeps frame rate listeners from being called
                // for packets that repeat the same rate.
                if (value == childSession) return;
                childSession = value;
                // Copying the event to a local means a listener detaching on another thread cannot
                // null it between the check and the call.
                var handler = windowAvailable;
                if (handler != null)
                {
                    handler(this, value);
                }
            }
        }

        /// <summary>
        /// Input event raised by DeployReference with a clone of each new timecode.
        /// </summary>
        event EventHandler<TimecodeInputEventArgs> valuesInitialized;

        event TimecodeChangedListener reasonInstance;

        event FrameRateChangedListener windowAvailable;

        event TimecodeSourceChangedListener windowToken;

        /// <summary>
        /// Checks the request in order and traces the first failure before returning false: a null
        /// rate, a source that allows no rates (any source but Auto), a value holding several rate
        /// flags, and a rate outside the allowed set. Only then is the card written, and the cache
        /// is updated after that write succeeds.
        /// </summary>
        public bool SetFrameRate(CFrameRate frameRate)
        {
            if(frameRate == null)
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: No FrameRate value available");
                return false;
            }

            // Returns NONE unless CurrentSource is Auto, so this check is what limits frame rate
            // changes to the Auto source.
            var encodeMap = FrameRatesAvailableInCurrentSource();
            if (encodeMap == eFrameRate.NONE)
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }

            // A CFrameRate can map to a flags value holding more than one rate, and only a single
            // rate has a list index to send.
            var schedulePaths = frameRate.ToEnum();
            if (!eFrameRateHelper.HasSingleValue(schedulePaths))
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }

            if (!eFrameRateHelper.HasValue(encodeMap, schedulePaths))
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: FrameRate requested not available in current source");
                return false;
            }

            // Every rate that passes the HasValue check is in firstHandler, so FindIndex returns 0
            // to 3 here and not -1.
            var indexOf = (StoreInfoAspectToken)firstHandler.FindIndex(rate => rate == schedulePaths);

            // Writes the index through DeployAspect field 0. A failed write leaves
            // CurrentFrameRate unchanged and raises no event.
            if (!ConnectPlugin(indexOf))
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetFrameRate: Failed to set Generator Standard field in EEPROM");
                return false;
            }
            // Going through the property setter raises the frame rate event only when the value
            // actually differs.
            CurrentFrameRate = frameRate;
            return true;

        }

        /// <summary>
        /// Raises childManager; DeployReference calls this for every timecode packet, before the
        /// repeat filter.
        /// </summary>
        void FreeMenu(EditorStackAspectToken queryID)
        {
            var effect = childManager;
            if (effect != null) effect(this, queryID);
        }

        public int TimecodePortUid
        {
            get
            {
                return logToken;
            }
        }

        public string TimecodePortName
        {
            get { return "Internal"; }
        }

        /// <summary>
        /// Null handlers are ignored, and a handler already in the invocation list is not added
        /// again, so each listener is called once per event.
        /// </summary>
        public void AttachInputHandler(EventHandler<TimecodeInputEventArgs> handle)
        {
            if (handle == null)
            {
                return;
            }

            // The null test comes first because GetInvocationList cannot be called on an event
            // with no subscribers.
            if (valuesInitialized == null || !valuesInitialized.GetInvocationList().Contains(handle))
            {
                valuesInitialized += handle;
            }
        }

        /// <summary>
        /// Removing a handler that was never attached has no effect on a delegate, so this needs no
        /// membership check.
        /// </summary>
        public void DetachInputHandler(EventHandler<TimecodeInputEventArgs> handle)
        {
            if (handle == null) return;
            valuesInitialized -= handle;
        }

        public void AttachTimecodeChanged(TimecodeChangedListener handle)
        {
            if (handle == null)
            {
                return;
            }

            if (reasonInstance == null || !reasonInstance.GetInvocationList().Contains(handle))
            {
                reasonInstance += handle;
            }
        }

        public void DetachTimecodeChanged(TimecodeChangedListener handle)
        {
            if (handle == null) return;
            reasonInstance -= handle;
        }

        /// <summary>
        /// Unlike the other Attach methods, this one calls a newly added listener right away with
        /// the cached rate. A duplicate attach gets neither the add nor that call.
        /// </summary>
        public void AttachFrameRateChanged(FrameRateChangedListener handle)
        {
            if (handle == null)
            {
                return;
            }

            if (windowAvailable == null || !windowAvailable.GetInvocationList().Contains(handle))
            {
                windowAvailable += handle;
                // New frame rate listeners are called at once with the current rate.
                handle(this, CurrentFrameRate);
            }
        }

        /// <summary>
        /// Removes the handler only when it is actually subscribed, guarding the null case the same
        /// way as AttachFrameRateChanged.
        /// </summary>
        public void DetachFrameRateChanged(FrameRateChangedListener handle)
        {
            if (handle == null) return;
            if (windowAvailable == null || !windowAvailable.GetInvocationList().Contains(handle)) return;
            windowAvailable -= handle;
        }

        /// <summary>
        /// The same duplicate rule as the other Attach methods, written as an early return.
        /// </summary>
        public void AttachSourceChanged(TimecodeSourceChangedListener handle)
        {
            if (handle == null) return;
            if (windowToken != null && windowToken.GetInvocationList().Contains(handle)) return;
            windowToken += handle;
        }

        public void DetachSourceChanged(TimecodeSourceChangedListener handle)
        {
            if (handle == null) return;
            if (windowToken == null || !windowToken.GetInvocationList().Contains(handle)) return;
            windowToken -= handle;
        }

        /// <summary>
        /// The set of rates a client may pick: all four listed rates under Auto, NONE under any
        /// other source.
        /// </summary>
        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            return CurrentSource == TimecodeSourceNames.Auto
              ? currentCaption
              : eFrameRate.NONE;
        }

        public TimecodeSourceNames ValidSources
        {
            get
            {
                return propStoreLength;
            }
        }

        /// <summary>
        /// Assigning a new source first writes it to the card through AttachRegistry. The event
        /// carries this port's uid, name and new source, along with the rates now allowed.
        /// </summary>
        public TimecodeSourceNames CurrentSource
        {
            get
            {
                return queryID;
            }
            set
            {
                // Field is updated after the card write, so a failed write is only traced and the
                // old value is kept without a change event.
                if (value == CurrentSource) return;
                if (!AttachRegistry(value))
                {
                    syncObjectSet.TraceEvent(TraceEventType.Error, 0, "CurrentSource: failed to set timecode source.");
                    return;
                }
                // The field changes only after the write succeeds, so ValidFrameRates in the event
                // below already reflects the new source.
                queryID = value;
                var handler = windowToken;
                if (handler != null)
                {
                    handler(this, new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid, TimecodePortName, queryID))
                    {
                        ValidFrameRates = FrameRatesAvailableInCurrentSource()
                    });
                }
            }
        }

        public Timecode AttachPage
        {
            get
            {
                return categoryLength;
            }
        }

        public static IEnumerable<eFrameRate> JoinSymbol
        {
            get
            {
                return firstHandler;
            }
        }

        /// <summary>
        /// Maps one source to two card values and writes them in order, first field 1 through
        /// SaveSelection and then field 2 through ToggleDirectory. Each failure is traced, and the
        /// method returns false at the first one.
        /// </summary>
        bool AttachRegistry(TimecodeSourceNames queryID)
        {
            // Rejects combined flags and any source outside ValidSources.
            if (!TimecodeSourceNamesHelper.HasSingleValue(queryID) || !TimecodeSourceNamesHelper.HasValue(ValidSources, queryID)) return false;

            // These are nullable so the switch can leave them unset on the default path, which
            // returns before the casts below. Every other case assigns both.
            AspectContextAspectToken? type;
            PackageTypeAspectToken? dll;
            switch (queryID)
            {
                case TimecodeSourceNames.Internal:
                    type = AspectContextAspectToken.activeFont;
                    dll = PackageTypeAspectToken.uriHandle;
                    break;

                case TimecodeSourceNames.RefIn:
                    type = AspectContextAspectToken.sessionCache;
                    dll = PackageTypeAspectToken.sessionCache;
                    break;

                case TimecodeSourceNames.VITC:
                    type = AspectContextAspectToken.queryID;
                    dll = PackageTypeAspectToken.queryID;
                    break;

                // Auto shares its field 2 value, PackageTypeAspectToken.queryID, with VITC, and
                // differs only in the field 1 value.
                case TimecodeSourceNames.Auto:
                    type = AspectContextAspectToken.uriHandle;
                    dll = PackageTypeAspectToken.queryID;
                    break;

                default:
                    syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetTimecodeSource: Invalid source");
                    return false;
            }

            // The casts are safe here because only the default case leaves the values unset, and
            // it has already returned.
            if (!SaveSelection((AspectContextAspectToken)type))
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetTimecodeSource: Failed to set Master Type field in EEPROM");
                return false;
            }
            if (!ToggleDirectory((PackageTypeAspectToken)dll))
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "SetTimecodeSource: Failed to set Generator Reference field in EEPROM");
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method and the five below each wrap one enum value as a single byte and write it
        /// with DeployAspect under a fixed field code: 2, 0, 1, 48, 49 and 50.
        /// </summary>
        public bool ToggleDirectory(PackageTypeAspectToken queryID)
        {
            var localBuffer = new[] { (byte)queryID };
            return DeployAspect(2, localBuffer);
        }

        public bool ConnectPlugin(StoreInfoAspectToken queryID)
        {
            var localBuffer = new[] { (byte)queryID };
            return DeployAspect(0, localBuffer);
        }

        public bool SaveSelection(AspectContextAspectToken queryID)
        {
            var localBuffer = new[] { (byte)queryID };
            return DeployAspect(1, localBuffer);
        }

        public bool DeleteToolbox(ConnectionSerializerAspectToken queryID)
        {
            var localBuffer = new[] { (byte)queryID };
            return DeployAspect(48, localBuffer);
        }

        public bool FreeDevice(MemoryAttributeAspectToken queryID)
        {
            var localBuffer = new[] { (byte)queryID };
            return DeployAspect(49, localBuffer);
        }

        public bool CloseEmulator(DatabaseCollectionAspectToken queryID)
        {
            var localBuffer = new[] { (byte)queryID };
            return DeployAspect(50, localBuffer);
        }

        /// <summary>
        /// Builds a packet of type 6 made of the field code byte followed by the data bytes, traces
        /// it, sends it with ShowConfig and returns that call's result. The length is cast to byte,
        /// so the data must stay under 256 bytes.
        /// </summary>
        bool DeployAspect(byte queryID, byte[] activeFont)
        {
            var localOutBuffer = WindowTreeAspectToken.ReplaceDeployment(6);
            localOutBuffer.GenerateReference(queryID);
            // For the one-byte arrays the wrappers pass, this appends bytes 0 to 0, so the packet
            // is type 6, then the field code, then one value byte.
            localOutBuffer.ExitBuilder(activeFont, 0, (byte)activeFont.Count());
            localOutBuffer.CloseEmulator();
            syncObjectSet.TraceEvent(TraceEventType.Information, 0, "WriteConfigDataToEeprom: {0}", localOutBuffer);

            var localReturn = lockMap.ShowConfig(localOutBuffer);

            // The buffer is released after the send whatever the result, so each one that is built
            // is released exactly once.
            WindowTreeAspectToken.UncheckEmulator(localOutBuffer);

            return localReturn;
        }

        /// <summary>
        /// Sends request type 35 with an empty body and waits through IncreaseNode for a reply
        /// identified by 131. A null reply is traced and returned as null. Otherwise the payload is
        /// decoded as a Timecode at the cached frame rate.
        /// </summary>
        public Timecode GenerateReference()
        {
            var localOutBuffer = WindowTreeAspectToken.ReplaceDeployment(35);
            localOutBuffer.CloseEmulator();

            var localIn = lockMap.IncreaseNode(localOutBuffer, 131);
            // The request buffer is released before the null check, so it is also released when no
            // reply arrives.
            WindowTreeAspectToken.UncheckEmulator(localOutBuffer);
            if (localIn == null)
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "RequestTimecodeReaderPosition: failed to get reader position.");
                return null;
            }
            // The reply packet is released only after DeployCommand has read its payload.
            var localPortion = DeploymentScopeAspectToken.DeployCommand(CurrentFrameRate, localIn.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(localIn);
            return localPortion;
        }

        /// <summary>
        /// Same steps as GenerateReference, but with request 36 and reply 132.
        /// </summary>
        public Timecode ExtractPackage()
        {
            var localOutBuffer = WindowTreeAspectToken.ReplaceDeployment(36);
            localOutBuffer.CloseEmulator();

            var localIn = lockMap.IncreaseNode(localOutBuffer, 132);
            WindowTreeAspectToken.UncheckEmulator(localOutBuffer);
            if (localIn == null)
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "RequestTimecodeGeneratorPosition: failed to get generator position.");
                return null;
            }
            var localPortion = DeploymentScopeAspectToken.DeployCommand(CurrentFrameRate, localIn.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(localIn);
            return localPortion;
        }

        /// <summary>
        /// Sends a generic command whose body length depends on the command number, using the
        /// command's Destination as the packet type. Command numbers outside the listed cases throw
        /// before anything is built or sent.
        /// </summary>
        bool CleanDockingPane(DomainInvokerAspectToken queryID)
        {
            byte localDataLen;

            // Commands 1 to 6 and 14 to 22 carry no data, 7 to 10 carry 1 byte, 11 and 12 carry 4
            // bytes, and 23 carries all of Data.
            switch (queryID.Command)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                    localDataLen = 0;
                    break;

                case 7:
                case 8:
                case 9:
                case 10:
                    localDataLen = 1;
                    break;

                case 11:
                case 12:
                    localDataLen = 4;
                    break;

                // The length is taken from Data itself and cast to byte, so a longer array has its
                // length wrapped. For example, 300 bytes gives 44.
                case 23:
                    localDataLen = (byte)(queryID.Data.Length);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            var localOutBuffer = WindowTreeAspectToken.ReplaceDeployment(queryID.Destination);
            localOutBuffer.GenerateReference(queryID.Command);
            // Data is appended only when both checks pass, so a command with zero length sends
            // just its command byte even when Data is set.
            if ((localDataLen != 0) && (queryID.Data != null))
            {
                localOutBuffer.ExitBuilder(queryID.Data, 0, localDataLen);
            }
            localOutBuffer.CloseEmulator();

            // A failed send is traced here, and the result is still returned to the caller.
            var localReturn = lockMap.ShowConfig(localOutBuffer);
            if (!localReturn)
            {
                syncObjectSet.TraceEvent(TraceEventType.Error, 0, "Failed to send generic command");
            }
            // The buffer is released after the trace on both the success and the failure path.
            WindowTreeAspectToken.UncheckEmulator(localOutBuffer);

            return localReturn;
        }

        /// <summary>
        /// Sends packet type 9 with one byte, 1 for true and 0 for false. It uses DisposeBitmap
        /// rather than ShowConfig, and it logs the packet to the console instead of the trace
        /// source.
        /// </summary>
        public bool SplitFunction(bool queryID)
        {
            var localOutBuffer = WindowTreeAspectToken.ReplaceDeployment(9);
            localOutBuffer.GenerateReference((byte)(queryID ? 1 : 0));
            localOutBuffer.CloseEmulator();

            Console.WriteLine("StartStopQuaterFrame sends {0}", localOutBuffer);

            // Returns the transport's result directly, with no trace when the send fails.
            var localReturn = lockMap.DisposeBitmap(localOutBuffer);

            WindowTreeAspectToken.UncheckEmulator(localOutBuffer);

            return localReturn;
        }

        /// <summary>
        /// ClearPath, ViewCondition and ResolveFile send commands 3, 1 and 4, each built with 0 as
        /// its second constructor argument. All three fall in the zero-length group, so only the
        /// command byte is sent.
        /// </summary>
        public bool ClearPath()
        {
            var localOutBuffer = new DomainInvokerAspectToken
                            (
                              3
                              , 0
                            );
            return CleanDockingPane(localOutBuffer);
        }

        public bool ViewCondition()
        {
            var localOutBuffer = new DomainInvokerAspectToken
                            (
                              1
                              , 0
                            );
            return CleanDockingPane(localOutBuffer);
        }

        public bool ResolveFile()
        {
            var localOutBuffer = new DomainInvokerAspectToken
                            (
                              4
                              , 0
                            );
            return CleanDockingPane(localOutBuffer);
        }

        /// <summary>
        /// Shortcut for SplitProject with 00:00:00:00 at the cached frame rate.
        /// </summary>
        public bool SearchMenu()
        {
            return SplitProject(new Timecode(CurrentFrameRate, 0, 0, 0, 0));
        }

        /// <summary>
        /// Sends command 11, which CleanDockingPane treats as a 4-byte command, so at most the
        /// first 4 bytes of the encoded time are sent.
        /// </summary>
        public bool SplitProject(Timecode queryID)
        {
            var localOutBuffer = new DomainInvokerAspectToken
                  (
                    11
                    , 0
                  );
            // The timecode is paired with the cached rate, not with its own rate, before being
            // encoded.
            localOutBuffer.Data = DeploymentScopeAspectToken.ReduceSelection(new TimeFromTimecode(CurrentFrameRate, queryID));
            return CleanDockingPane(localOutBuffer);
        }

        /// <summary>
        /// Raised for every decoded timecode packet, including ones that repeat the last value.
        /// </summary>
        public event EventHandler<EditorStackAspectToken> childManager;

        /// <summary>
        /// Takes an incoming timecode packet, corrects a two-frame jump, updates the cached rate
        /// and tells listeners about any value that has changed.
        /// </summary>
        internal void DeployReference(StreamTreeAspectToken queryID)
        {
            var localResult = new EditorStackAspectToken(queryID.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(queryID);
            // If the new frame number is exactly two past the last reported one, BackOneFrame is
            // applied for at most 25 packets in a row. For example, after frame 100, a packet at
            // 102 is pulled back and the counter rises by one.
            if ((localResult.UncheckAction.FrameNumber == categoryLength.FrameNumber + 2) && (dataEnabled < 25))
            {
                localResult.UncheckAction.BackOneFrame();
                ++dataEnabled;
            }
            else
            {
                // A packet that does not qualify, or a run that reaches 25, resets the counter, so
                // the next jump can be corrected again.
                dataEnabled = 0;
            }

            // Taking the rate from the packet raises the frame rate event before the timecode
            // events whenever the rate differs.
            CurrentFrameRate = localResult.ExitXmlFile;

            FreeMenu(localResult);
            // Packets equal to the last reported timecode raise only childManager.
            if (localResult.UncheckAction != categoryLength)
            {
                // Both events get a clone, so listeners never hold the object that the packet
                // result or this cache refers to.
                var localValueAsTimecode = (Timecode)localResult.UncheckAction.Clone();
                var localTimecodeChanged = reasonInstance;
                if (localTimecodeChanged != null)
                {
                    localTimecodeChanged(this, new TimecodeValueEventArgs(new TimeFromTimecode(localResult.ExitXmlFile, localValueAsTimecode)));
                }

                var localInput = valuesInitialized;
                if (localInput != null)
                {
                    localInput(this, new TimecodeInputEventArgs(localValueAsTimecode));
                }

                // The cache is updated only after both events have been raised, so listeners run
                // while it still holds the previous value.
                categoryLength = localValueAsTimecode;
            }
        }

        public event EventHandler<VectorTreeAspectToken> wrapperInitialized;

        /// <summary>
        /// Decodes a matching packet into a VectorTreeAspectToken at the cached frame rate and
        /// raises wrapperInitialized. The packet is released after decoding, because the
        /// constructor reads its payload.
        /// </summary>
        internal void DetachView(StreamTreeAspectToken queryID)
        {
            // Only packets whose ConnectTreeNode is exactly 4 are handled; others are returned to
            // the pool and left.
            if (queryID.ConnectTreeNode != 4) { StreamTreeAspectToken.UncheckEmulator(queryID); return; }
            // Decoding happens before the release on this path, for the same reason as in the
            // other handlers.
            var localResult = new VectorTreeAspectToken(queryID.RemoveAssembly, CurrentFrameRate);
            StreamTreeAspectToken.UncheckEmulator(queryID);

            var localFrameRateChanged = wrapperInitialized;
            if (localFrameRateChanged != null)
            {
                localFrameRateChanged(this, localResult);
            }
        }

        public event EventHandler<VectorTreeAspectToken> timerHandle;

        /// <summary>
        /// Same filter and decode as DetachView, but raises timerHandle.
        /// </summary>
        internal void EnableAspect(StreamTreeAspectToken queryID)
        {
            if (queryID.ConnectTreeNode != 4) { StreamTreeAspectToken.UncheckEmulator(queryID); return; }
            var localResult = new VectorTreeAspectToken(queryID.RemoveAssembly, CurrentFrameRate);
            StreamTreeAspectToken.UncheckEmulator(queryID);

            var localFrameRateChanged = timerHandle;
            if (localFrameRateChanged != null)
            {
                localFrameRateChanged(this, localResult);
            }
        }

        public event EventHandler<VectorTreeAspectToken> queryEnabled;

        /// <summary>
        /// Same filter and decode again, raising queryEnabled.
        /// </summary>
        internal void UpdatePath(StreamTreeAspectToken queryID)
        {
            if (queryID.ConnectTreeNode != 4) { StreamTreeAspectToken.UncheckEmulator(queryID); return; }
            var localResult = new VectorTreeAspectToken(queryID.RemoveAssembly, CurrentFrameRate);
            StreamTreeAspectToken.UncheckEmulator(queryID);

            var localFrameRateChanged = queryEnabled;
            if (localFrameRateChanged != null)
            {
                localFrameRateChanged(this, localResult);
            }
        }

        public event EventHandler<FileProviderAspectToken> urlAvailable;

        /// <summary>
        /// Accepts only packets whose ConnectTreeNode is exactly 8. It decodes them into a
        /// FileProviderAspectToken without a frame rate and raises urlAvailable.
        /// </summary>
        internal void JoinXmlFile(StreamTreeAspectToken queryID)
        {
            if (queryID.ConnectTreeNode != 8) { StreamTreeAspectToken.UncheckEmulator(queryID); return; }
            var localResult = new FileProviderAspectToken(queryID.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(queryID);

            var localUserBitsAvailable = urlAvailable;
            if (localUserBitsAvailable != null)
            {
                localUserBitsAvailable(this, localResult);
            }
        }

        public event EventHandler<ServerStackAspectToken> pathID;

        /// <summary>
        /// Decodes packets with ConnectTreeNode of 1 or more into a ServerStackAspectToken and
        /// raises pathID.
        /// </summary>
        internal void CloneAddin(StreamTreeAspectToken queryID)
        {
            // Packets with ConnectTreeNode under 1 are released and ignored.
            if (queryID.ConnectTreeNode < 1) { StreamTreeAspectToken.UncheckEmulator(queryID); return; }
            var localResult = new ServerStackAspectToken(queryID.RemoveAssembly);
            StreamTreeAspectToken.UncheckEmulator(queryID);

            var localReason = pathID;
            if (localReason != null)
            {
                localReason(this, localResult);
            }
        }

        public event EventHandler<ServerStackAspectToken> idHeader;

        /// <summary>
        /// Same check and decode as CloneAddin, written as if/else, but raises idHeader. The packet
        /// is released on both branches.
        /// </summary>
        internal void EditSolution(StreamTreeAspectToken queryID)
        {
            if (queryID.ConnectTreeNode >= 1)
            {
                var localResult = new ServerStackAspectToken(queryID.RemoveAssembly);
                StreamTreeAspectToken.UncheckEmulator(queryID);

                var localSplitTimeChanged = idHeader;
                if (localSplitTimeChanged != null)
                {
                    localSplitTimeChanged(this, localResult);
                }
            }
            else
            {
                StreamTreeAspectToken.UncheckEmulator(queryID);
            }
        }
    }
}
