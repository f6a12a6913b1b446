using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;

using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// Timecode Input from Internal hardware generator on SyncCard.
    /// </summary>
    /// Makes the decision to communicate with the  harware generator as it is only available in a few cases
    internal sealed class ProcessStackPaneSite : ITimecodePort
    {
        /// <summary>
        /// Any of these sources can be handled by this class.
        /// </summary>
        private const TimecodeSourceNames handlerSet =
            TimecodeSourceNames.External1 | TimecodeSourceNames.External2 |
            TimecodeSourceNames.Internal | TimecodeSourceNames.AutoDetect;

        /// <summary>
        /// <see cref="eFrameRate"/>
        /// </summary>
        private static readonly List<eFrameRate> reasonPosition = new List<eFrameRate>
                                                       {eFrameRate.Frms25, eFrameRate.Frms30FrNonDrop, eFrameRate.Frms24, eFrameRate.Frms30FrDrop};

        /// <summary>
        /// All frame rates of <see cref="reasonPosition"/> combined.
        /// </summary>
        private static readonly eFrameRate idInitialized;

        private int urlList;

        private TimecodeSourceNames childHandler;

        private readonly SeverityTraceSource currentOptions;

        private readonly EmulatorStreamPaneSite activeSession;

        private readonly int nameDisposed;

        static ProcessStackPaneSite()
        {
            // OR of all supported rates, for example Frms25 | Frms30FrNonDrop | Frms24 |
            // Frms30FrDrop, used as the set of rates allowed in AutoDetect.
            idInitialized = reasonPosition.Aggregate(default(eFrameRate), CloneTextFile);
        }

        /// <summary>
        /// Initialises itself.
        /// </summary>
        /// <param name="childHandler"></param>
        /// <param name="sessionPosition"></param>
        public ProcessStackPaneSite(SeverityTraceSource childHandler, EmulatorStreamPaneSite sessionPosition)
        {
            // The port id is requested before the port is added to the manager, so it is set
            // before the manager sees this port.
            nameDisposed = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            currentOptions = childHandler;
            activeSession = sessionPosition;
            // Registering in the constructor hands this instance to the manager before any caller
            // code runs.
            Singleton<TimecodePortManager>.Instance.Add(this, false);
        }

        private Timecode addressAvailable = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

        
        private CFrameRate colorInstance = new CFrameRate(eFrameRate.Frms25);

        /// <summary>
        /// Gets or sets the currently selected frame rate for internal generator.
        /// </summary>
        public CFrameRate CurrentFrameRate
        {
            get
            {
                return colorInstance;
            }
            private set
            {
                if (value != colorInstance)
                {
                    colorInstance = value;
                    var frameRateChanged = captionCache;
                    if (null != frameRateChanged)
                        frameRateChanged(this, value);
                }
            }
        }

        /// <summary>
        /// Sets the frame rate on device if the current source allows setting,
        /// otherwise false.
        /// </summary>
        /// <param name="frameRate"></param>
        public bool SetFrameRate(CFrameRate frameRate)
        {
            if (null == frameRate)
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                          "SetFrameRate: No FrameRate value available");
                return false;
            }

            eFrameRate outputCount = FrameRatesAvailableInCurrentSource();

            // Outside AutoDetect no rate may be set, so the request is refused before anything is
            // written to the card.
            if (outputCount == default(eFrameRate))
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                          "SetFrameRate: Current source does not allow changes to frame rate");
                return false;
            }

            var matchPlugin =
                new ToolboxContextPaneSite {childHandler = frameRate.ToEnum()};
            // A combined flag value would not match any single list entry, and FindIndex would
            // then return -1 and write that as a standard.
            if (!matchPlugin.childHandler.HasSingleValue())
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                          "SetFrameRate: FrameRate variable has multiple rates set");
                return false;
            }

            // Only rates in idInitialized pass, and that set is non-empty only in AutoDetect, so
            // the index found below is never -1 here.
            if (!outputCount.HasValue(matchPlugin.childHandler))
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                          "SetFrameRate: FrameRate requested not available in current source");
                return false;
            }

            // The index in reasonPosition is the value written to the card, so the list order is
            // the standard code: Frms25 gives 0, Frms30FrNonDrop gives 1, Frms24 gives 2,
            // Frms30FrDrop gives 3. Reordering the list changes what is written.
            var piecewiseOptions = (TeltanexDictionaryPaneSite) reasonPosition.FindIndex(matchPlugin.RebuildNode);

            if (!DeployDisk(piecewiseOptions))
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                          "SetFrameRate: Failed to set Generator Standard field in EEPROM");
                return false;
            }

            // The property setter raises the frame rate event only when the value differs, and
            // only after the card accepted the write.
            CurrentFrameRate = frameRate;

            return true;
        }

        /// <summary>
        /// Readonly.
        /// </summary>
        public int TimecodePortUid
        {
            get { return nameDisposed; }
        }

        /// <summary>
        /// Readonly.
        /// </summary>
        public string TimecodePortName
        {
            get { return "Internal"; }
        }

        /// <summary>
        /// Attaches an input handler to this Port.
        /// </summary>
        /// <param name="handle"></param>
        public void AttachInputHandler(EventHandler<TimecodeInputEventArgs> handle)
        {
            if (null == handle)
                return;

            // ignoring because port already contains this handler.
            if (null != keywordsInitialized && keywordsInitialized.GetInvocationList().Contains(handle))
                return;

            keywordsInitialized += handle;
        }

        /// <summary>
        /// Detaches an input handler from this Port.
        /// </summary>
        /// <param name="handle"></param>
        public void DetachInputHandler(EventHandler<TimecodeInputEventArgs> handle)
        {
            if (null == handle)
                return;

            keywordsInitialized -= handle;
        }

        /// <summary>
        /// Attaches a handler that is called when Timecode change.
        /// </summary>
        /// <param name="handle"></param>
        public void AttachTimecodeChanged(TimecodeChangedListener handle)
        {
            if (null == handle)
                return;

            // ignoring because port already contains this handler.
            if (null != nextQuery && nextQuery.GetInvocationList().Contains(handle))
                return;

            nextQuery += handle;
        }

        /// <summary>
        /// Detaches the handler that is called when Timecode change.
        /// </summary>
        /// <param name="handle"></param>
        public void DetachTimecodeChanged(TimecodeChangedListener handle)
        {
            if (null == handle)
                return;

            nextQuery -= handle;
        }

        /// <summary>
        /// Attaches a handler that is called when the Framte Rate change.
        /// </summary>
        /// <param name="handle"></param>
        public void AttachFrameRateChanged(FrameRateChangedListener handle)
        {
            if (null == handle)
                return;

            // ignoring because port already contains this handler.
            if (null != captionCache && captionCache.GetInvocationList().Contains(handle))
                return;

            captionCache += handle;

            // A new frame rate handler is called once at once with the current rate, so it does
            // not wait for the next change to learn it.
            handle.Invoke(this, CurrentFrameRate);
        }

        /// <summary>
        /// Detaches a handler that is called when the Framte Rate change.
        /// </summary>
        /// <param name="handle"></param>
        public void DetachFrameRateChanged(FrameRateChangedListener handle)
        {
            // Removing a handler not attached is a no-op here, and the list is checked first.
            if (null == handle || null == captionCache || !captionCache.GetInvocationList().Contains(handle))
                return;

            captionCache -= handle;
        }

        /// <summary>
        /// Attaches a handler that is called when Timecode source change
        /// </summary>
        /// <param name="handle"></param>
        public void AttachSourceChanged(TimecodeSourceChangedListener handle)
        {
            if (null == handle)
                return;

            // ignoring because port already contains this handler.
            if (null != firstSession && firstSession.GetInvocationList().Contains(handle))
                return;

            firstSession += handle;
        }

        /// <summary>
        /// Detaches the handler that is called when the Timecode source change.
        /// </summary>
        /// <param name="handle"></param>
        public void DetachSourceChanged(TimecodeSourceChangedListener handle)
        {
            if (null == handle || null == firstSession || !firstSession.GetInvocationList().Contains(handle))
                return;

            firstSession -= handle;
        }

        /// <summary>
        /// Frame rates that can be set in the current source.
        /// </summary>
        /// <returns></returns>
        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Only AutoDetect allows frame rate changes; every other source reports the empty set,
            // which SetFrameRate treats as refusal.
            return CurrentSource == TimecodeSourceNames.AutoDetect ? idInitialized : default(eFrameRate);
        }

        /// <summary>
        /// Readonly.
        /// </summary>
        public TimecodeSourceNames ValidSources
        {
            get { return handlerSet; }
        }

        /// <summary>
        /// Gets or sets the current source if not already set.
        /// </summary>
        public TimecodeSourceNames CurrentSource
        {
            get
            {
                return childHandler;
            }
            set
            {
                // The field is stored and the source event raised only when writing to the card
                // succeeds; a failure is traced.
                if (value != CurrentSource)
                {
                    if (!SetSource(value))
                    {
                        currentOptions.TraceEvent(TraceEventType.Error, 0,
                                                "CurrentSource: failed to set timecode source.");
                        return;
                    }
                    // The field is assigned before the event so that
                    // FrameRatesAvailableInCurrentSource reports on the new source in the event
                    // below.
                    childHandler = value;

                    var sourceChanged = firstSession;
                    if (null != sourceChanged)
                        sourceChanged(this, new TimecodeSourceValueEventArgs(new TimecodeSource(TimecodePortUid, TimecodePortName, childHandler)) { ValidFrameRates = FrameRatesAvailableInCurrentSource() });
                }
            }
        }

        /// <summary>
        /// Gets the Port's current Timecode. Read-only.
        /// </summary>
        public Timecode ReplacePage
        {
            get { return addressAvailable; }
        }

        /// <summary>
        /// Read-only list of supported frame rates.
        /// </summary>
        public static IEnumerable<eFrameRate> BatchBuildRegistry
        {
            get { return reasonPosition; }
        }

        #region Implementation of ITimecodePort

        /// <summary>
        /// Callback that produces Timecode to its Timecode Port subscribers.
        /// </summary>
        private event TimecodeChangedListener nextQuery;

        /// <summary>
        /// Callback that produces frame rate changes to its Timecode Port subscribers.
        /// </summary>
        private event FrameRateChangedListener captionCache;

        /// <summary>
        /// Callback that produces source changes to its Timecode Port subscribers.
        /// </summary>
        private event TimecodeSourceChangedListener firstSession;

        /// <summary>
        /// Callback that produces Timecode input data to its subscribers. Use this with Interrupt Input only.
        /// </summary>
        private event EventHandler<TimecodeInputEventArgs> keywordsInitialized;

        /// <summary>
        /// Configures the SyncCard hardware to use the given timecode source.
        /// <param name="childHandler">Timecode source </param>
        /// </summary>
        private bool SetSource(TimecodeSourceNames childHandler)
        {
            // Only one flag may be set and it must be in handlerSet.
            if (!childHandler.HasSingleValue() || !ValidSources.HasValue(childHandler))
                return false;

            NodeLayoutPaneSite sourceSelect;
            DeploymentListPaneSite lockSelect;

            switch (childHandler)
            {
                case TimecodeSourceNames.External1:
                    sourceSelect = NodeLayoutPaneSite.sessionPosition;
                    lockSelect = DeploymentListPaneSite.userDataAvailable;
                    break;
                case TimecodeSourceNames.External2:
                    sourceSelect = NodeLayoutPaneSite.idInstance;
                    lockSelect = DeploymentListPaneSite.idInstance;
                    break;
                case TimecodeSourceNames.Internal:
                    sourceSelect = NodeLayoutPaneSite.childHandler;
                    lockSelect = DeploymentListPaneSite.childHandler;
                    break;
                case TimecodeSourceNames.AutoDetect:
                    sourceSelect = NodeLayoutPaneSite.userDataAvailable;
                    lockSelect = DeploymentListPaneSite.childHandler;
                    break;
                default:
                    currentOptions.TraceEvent(TraceEventType.Error, 0,
                                            "SetTimecodeSource: Invalid source");
                    return false;
            }


            // changes key characteristics of the chip's behavior, including the frame Timecode source itself
            if (!UncheckProject(sourceSelect))
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                        "SetTimecodeSource: Failed to set Master Type field in EEPROM");
                return false;
            }

            // setting the Timecode Source -- locking to external source
            if (!ChangeDomain(lockSelect))
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                        "SetTimecodeSource: Failed to set Generator Reference field in EEPROM");
                return false;
            }

            return true;
        }

        #endregion

        #region Reading and Writing from SyncCard

        /// <summary>
        /// Writes generator reference to SyncCard, then 
        /// <param name="childHandler">New generator reference</param>
        /// <returns>true if the value was written successfully, otherwise false</returns>
        /// </summary>
        public bool ChangeDomain(DeploymentListPaneSite childHandler)
        {
            byte[] sessionPosition = new byte[1];
            // A fresh byte is zero, so OR-ing sets it to exactly the enum value; only the low byte
            // of the value is written.
            sessionPosition[0] |= (byte)childHandler;
            // Register index 2 holds the generator reference; 0 holds the standard, 1 the master
            // type, and 48 to 50 the other settings below.
            return CloseSelection(2, sessionPosition);
        }

        /// <summary>
        /// Writes frame rate to SyncCard, then 
        /// <param name="childHandler">New frame rate</param>
        /// <returns>true if the value was written successfully, otherwise false</returns>
        /// </summary>
        public bool DeployDisk(TeltanexDictionaryPaneSite childHandler)
        {
            byte[] position = new byte[1];
            position[0] |= (byte)childHandler;
            return CloseSelection(0, position);
        }

        /// <summary>
        /// Writes Timecode source to SyncCard, then 
        /// <param name="childHandler">New Timecode source</param>
        /// <returns>true if the value was written successfully, otherwise false</returns>
        /// </summary>
        public bool UncheckProject(NodeLayoutPaneSite childHandler)
        {
            return CloseSelection(1, new[] { (byte)childHandler });
        }

        /// <summary>
        /// Writes generator channel to SyncCard, then 
        /// <param name="childHandler">New generator channel</param>
        /// <returns>true if the value was written successfully, otherwise false</returns>
        /// </summary>
        public bool ChangePane(BitmapInfoPaneSite childHandler)
        {
            byte[] position = new byte[1];
            position[0] |= (byte)childHandler;
            return CloseSelection(48, position);
        }

        /// <summary>
        /// Writes frame rate to SyncCard, then 
        /// <param name="childHandler">New frame rate</param>
        /// <returns>true if the value was written successfully, otherwise false</returns>
        /// </summary>
        public bool SearchPackage(MemorySettingsPaneSite childHandler)
        {
            byte[] position = new byte[1];
            position[0] |= (byte)childHandler;
            return CloseSelection(49, position);
        }

        /// <summary>
        /// Writes Timecode source to SyncCard, then 
        /// <param name="childHandler">New Timecode source</param>
        /// <returns>true if the value was written successfully, otherwise false</returns>
        /// </summary>
        public bool SelectDevice(DatabaseResolverPaneSite childHandler)
        {
            byte[] position = new byte[1];
            position[0] |= (byte)childHandler;
            return CloseSelection(50, position);
        }

        /// <summary>
        /// Sets generic command to hardware.
        /// </summary>
        /// <param name="childHandler"></param>
        /// <param name="sessionPosition"></param>
        /// <returns></returns>
        private bool CloseSelection(byte childHandler, byte[] sessionPosition)
        {
            // Each write builds a command packet of type 6 carrying the register index and data,
            // then releases it whether or not the write succeeded.
            ComponentLayoutPaneSite item = ComponentLayoutPaneSite.ShowDockingPane(6);
            item.CloseSelection(childHandler);
            // The data length is taken as a byte, so only arrays up to 255 bytes are written in
            // full.
            item.UncheckBuilder(sessionPosition, 0, (byte)sessionPosition.Count());
            item.SearchPackage();

            currentOptions.TraceEvent(TraceEventType.Information, 0, "WriteConfigDataToEeprom: {0}", item);
            bool channelHandler = activeSession.CopyEmulator(item);

            // The packet goes back to its pool after the send; it must not be used after this
            // line.
            ComponentLayoutPaneSite.ClearTextFile(item);

            return channelHandler;
        }

        /// <summary>
        /// <see cref="ITimecodePort.RequestTimecodeReaderPosition"/>
        /// </summary>
        public Timecode HideXmlFile()
        {
            ComponentLayoutPaneSite item = ComponentLayoutPaneSite.ShowDockingPane(35);
            item.SearchPackage();

            // Request type 35 is answered by reply 131; a null reply means nothing usable came
            // back and null is returned.
            ProjectTypePaneSite response = activeSession.SortPlugin(item, 131);
            ComponentLayoutPaneSite.ClearTextFile(item);
            if (null == response)
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                        "RequestTimecodeReaderPosition: failed to get reader position.");
                return null;
            }

            // The reply is read with the current frame rate, so a rate change not yet reported
            // gives a timecode in the old rate.
            var attachInvoker = DirectoryScopePaneSite.LoadMenuItem(CurrentFrameRate, response.CloneTextFile);
            // The reply is released after its data is read and before the timecode is returned.
            ProjectTypePaneSite.ClearTextFile(response);
            return attachInvoker;
        }
        #endregion

        /// <summary>
        /// <see cref="ITimecodePort.RequestTimecodeGeneratorPosition"/>
        /// </summary>
        public Timecode RegisterContext()
        {
            // This is what we send: [channelIdentifier][size][crc][0x84]
            ComponentLayoutPaneSite item = ComponentLayoutPaneSite.ShowDockingPane(36);
            item.SearchPackage();

            // Request type 36 is answered by reply 132, the generator position, handled the same
            // way as the reader position.
            ProjectTypePaneSite response = activeSession.SortPlugin(item, 132);
            ComponentLayoutPaneSite.ClearTextFile(item);
            if (null == response)
            {
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                        "RequestTimecodeGeneratorPosition: failed to get generator position.");
                return null;
            }

            var attachInvoker = DirectoryScopePaneSite.LoadMenuItem(CurrentFrameRate, response.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile(response);
            return attachInvoker;
        }

        /// <summary>
        /// Issues <see cref="FormLayoutPaneSite"/>, waits for response
        /// </summary>
        /// <param name="childHandler"><see cref="FormLayoutPaneSite"/></param>
        /// <returns>issued and acknowledged, otherwise false</returns>
        /// <exception cref="ArgumentOutOfRangeException"><see cref="FormLayoutPaneSite"/></exception>
        private bool ViewIcon(FormLayoutPaneSite childHandler)
        {
            byte sessionPosition;
            // The data length sent follows from the command number: 0 bytes for plain requests, 1
            // for commands 7 to 10, 4 for 11 and 12, and the whole data array for 23. Any other
            // command throws before a packet is taken.
            switch (childHandler.Command)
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
                    sessionPosition = 0;
                    break;
                case 7:
                case 8:
                case 9:
                case 10:
                    sessionPosition = 1;
                    break;
                case 11:
                case 12:
                    sessionPosition = 4;
                    break;
                case 23:
                    sessionPosition = (byte)childHandler.Data.Length;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            ComponentLayoutPaneSite sequence = ComponentLayoutPaneSite.ShowDockingPane(childHandler.Destination);
            sequence.CloseSelection(childHandler.Command);
            // No data is written when the length is zero or Data is null, so plain requests carry
            // only the command byte.
            if (sessionPosition != 0 && null != childHandler.Data)
                sequence.UncheckBuilder(childHandler.Data, 0, sessionPosition);
            sequence.SearchPackage();

            bool cacheNode = activeSession.CopyEmulator(sequence);

            if (!cacheNode)
                currentOptions.TraceEvent(TraceEventType.Error, 0,
                                        "Failed to send generic command");

            ComponentLayoutPaneSite.ClearTextFile(sequence);
            return cacheNode;
        }

        /// <summary>
        /// <see cref="ITimecodePort.StartStopQuaterFrame"/>
        /// </summary>
        /// <param name="childHandler">True starts QF, false stops QF</param>
        /// <returns>See above</returns>
        public bool PrintFile(bool childHandler)
        {
            ComponentLayoutPaneSite item = ComponentLayoutPaneSite.ShowDockingPane(9);
            // Packet type 9 carries one byte: 1 starts quarter frame, 0 stops it.
            item.CloseSelection((byte)(childHandler ? 1 : 0));
            item.SearchPackage();

            Console.WriteLine("StartStopQuaterFrame sends {0}", item);

            // This send uses ResolveConnection, not CopyEmulator as the register writes do.
            bool childIdentifier = activeSession.ResolveConnection(item);

            ComponentLayoutPaneSite.ClearTextFile(item);
            return childIdentifier;
        }

        /// <summary>
        /// Issues <see cref="ITimecodePort.GetMasterType"/>, waits for response
        /// </summary>
        /// <returns>issued and acknowledged, otherwise false</returns>
        public bool ChangeDrive()
        {
            var sequence = new FormLayoutPaneSite(3, 0);
            return ViewIcon(sequence);
        }

        /// <summary>
        /// Issues <see cref="ITimecodePort.GetVideoStandard"/>, waits for response
        /// </summary>
        /// <returns>issued and acknowledged, otherwise false</returns>
        public bool RebuildMethod()
        {
            var sequence = new FormLayoutPaneSite(1, 0);
            return ViewIcon(sequence);
        }

        /// <summary>
        /// Issues <see cref="ITimecodePort.GetStartTime"/>, waits for response
        /// </summary>
        /// <returns>issued and acknowledged, otherwise false</returns>
        public bool IncreaseServer()
        {
            var sequence = new FormLayoutPaneSite(4, 0);
            return ViewIcon(sequence);
        }

        /// <summary>
        /// Resets the generator to it's default start time or at least should.
        /// </summary>
        /// <returns>False if the hardware didn't get the command</returns>
        public bool CloseMethod()
        {
            // Start time 00:00:00:00 in the current frame rate, sent with command 11.
            return DeleteRegistry(new Timecode(CurrentFrameRate, (byte)0, (byte)0, (byte)0, (byte)0));
        }

        /// <summary>
        /// Issues <see cref="ITimecodePort.SetStartTime"/>, waits for response
        /// </summary>
        /// <param name="childHandler">start time from generator</param>
        /// <returns>issued and acknowledged, otherwise false</returns>
        public bool DeleteRegistry(Timecode childHandler)
        {
            FormLayoutPaneSite item;
            var sequence = new FormLayoutPaneSite(11, 0);
            // Command 11 sends 4 data bytes in ViewIcon, so the encoded start time must be at
            // least 4 bytes long.
            sequence.Data = DirectoryScopePaneSite.DetachMenu(new TimeFromTimecode(CurrentFrameRate, childHandler));
            item = sequence;
            return ViewIcon(item);
        }

        #region SyncCard Output Message Handlers

        /// <summary>
        /// Notification when output sync card is synchronized.
        /// </summary>
        public event EventHandler<PaneDictionaryPaneSite> windowLength;

        private void AddDomain(PaneDictionaryPaneSite response)
        {
            var afterCallback = windowLength;
            if (null != afterCallback)
                afterCallback(this, response);
        }

        /// <summary>
        /// Notification to parent when change time code.
        /// </summary>
        /// <param name="childHandler">this is what we've just received from the output sync card.</param>
        internal void AttachSelection(ProjectTypePaneSite childHandler)
        {
            var item = new PaneDictionaryPaneSite(childHandler.CloneTextFile);
            
            // The raw message is released as soon as its data has been copied into the status
            // object.
            ProjectTypePaneSite.ClearTextFile(childHandler);

            // The card can report a frame two ahead of the last one passed on; up to 25 times in a
            // row that frame is stepped back by one, so subscribers see a steady count. Any other
            // step resets the counter to zero, so a longer run of +2 frames is then passed on
            // unchanged.
            if (item.AttachAssistant.FrameNumber == addressAvailable.FrameNumber + 2 && urlList < 25)
            {
                item.AttachAssistant.BackOneFrame();
                urlList++;
            }
            else
            {
                urlList = 0;
            }

            // The frame rate reported by the card replaces the stored one; the setter raises the
            // event only on a real change.
            CurrentFrameRate = item.DisconnectServer;

            AddDomain(item);

            // Frame rate and the raw status message are always forwarded above, but timecode
            // subscribers are only called when the timecode differs from the last one stored, so a
            // repeated frame raises no timecode or input event.
            if (item.AttachAssistant == addressAvailable)
            {
                return;
            }


            // A clone is handed to subscribers and kept as the last value, so later changes to the
            // status message object do not alter the stored timecode.
            var newTimecode = (Timecode)item.AttachAssistant.Clone();
            var diagnosticChangeEventInstance = nextQuery;
            if (null != diagnosticChangeEventInstance)
                diagnosticChangeEventInstance(this,
                                          new TimecodeValueEventArgs(new TimeFromTimecode(item.DisconnectServer, newTimecode)));

            var registryInstance = keywordsInitialized;
            if (null != registryInstance)
                registryInstance(this, new TimecodeInputEventArgs(newTimecode));
            // The stored timecode is updated only after both events are raised, so handlers still
            // see the previous value through ReplacePage while they run.
            addressAvailable = newTimecode;
        }

        /// <summary>
        /// Notification when frame diagram change from the output sync card.
        /// Not used as we need to track if the sync card reports different
        /// frame diagram from what we have set to. Anything wrong we change it back
        /// </summary>
        public event EventHandler<FormOptionsPaneSite> nextWrapper;

        /// <summary>
        /// Notification of frame diagram change.
        /// </summary>
        /// <param name="childHandler">this is what we've just received from the output sync card.</param>
        internal void RebuildServer(ProjectTypePaneSite childHandler)
        {
            // Only 4-byte frame messages are handled; any other length is released and ignored.
            if (childHandler.SplitImage != 4)
            {
                ProjectTypePaneSite.ClearTextFile(childHandler);
                return;
            }
            var item = new FormOptionsPaneSite(childHandler.CloneTextFile, CurrentFrameRate);
            ProjectTypePaneSite.ClearTextFile(childHandler);
            var led = nextWrapper;
            if (null != led)
                led(this, item);
        }

        /// <summary>
        /// Notification when input frame diagram change from the output sync card.
        /// </summary>
        public event EventHandler<FormOptionsPaneSite> handlerDisposed;

        /// <summary>
        /// Notification when input frame diagram change.
        /// </summary>
        /// <param name="childHandler">this is what we've just received from the output sync card.</param>
        internal void ToggleAssistant(ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 4)
            {
                ProjectTypePaneSite.ClearTextFile(childHandler);
                return;
            }
            var item = new FormOptionsPaneSite(childHandler.CloneTextFile, CurrentFrameRate);
            ProjectTypePaneSite.ClearTextFile(childHandler);
            var led = handlerDisposed;
            if (null != led)
                led(this, item);
        }

        /// <summary>
        /// Notification when output frame diagram change from the output sync card.
        /// Not used as we need to track if the sync card reports different
        /// frame diagram from what we have set to. Anything wrong we change it back
        /// </summary>
        public event EventHandler<FormOptionsPaneSite> fontDisposed;

        /// <summary>
        /// Notification when output frame diagram change.
        /// </summary>
        /// <param name="childHandler">this is what we've just received from the output sync card.</param>
        internal void ReplacePlugin(ProjectTypePaneSite childHandler)
        {
            if (childHandler.SplitImage != 4)
            {
                ProjectTypePaneSite.ClearTextFile(childHandler);
                return;
            }
            var item = new FormOptionsPaneSite(childHandler.CloneTextFile, CurrentFrameRate);
            ProjectTypePaneSite.ClearTextFile(childHandler);
            var led = fontDisposed;
            if (null != led)
                led(this, item);
        }

        /// <summary>
        /// Notification when jam sync change from the output sync card.
        /// Not used as we need to track if the sync card reports different
        /// jamsync from what we have set to. Anything wrong we change it back
        /// </summary>
        public event EventHandler<PathInvokerPaneSite> valuesHeader;

        /// <summary>
        /// Notification when jam sync change.
        /// </summary>
        /// <param name="childHandler">this is what we've just received from the output sync card.</param>
        internal void UncheckDisk(ProjectTypePaneSite childHandler)
        {
            // Jam sync messages must be exactly 8 bytes; others are released and ignored.
            if (childHandler.SplitImage != 8)
            {
                ProjectTypePaneSite.ClearTextFile(childHandler);
                return;
            }
            var item = new PathInvokerPaneSite(childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile(childHandler);
            var item1 = valuesHeader;
            if (null != item1)
                item1(this, item);
        }

        /// <summary>
        /// Notification when output generator state change from the sync card.
        /// Not used as we need to track if the sync card reports different
        /// generator references from what we have set to. Anything wrong we change it back
        /// </summary>
        public event EventHandler<ControlConverterPaneSite> parentQuery;

        /// <summary>
        /// Notification when output generator state change.
        /// </summary>
        /// <param name="childHandler">this is what we've just received from the output sync card.</param>
        internal void RemoveFile(ProjectTypePaneSite childHandler)
        {
            // Any non-empty message is taken as generator state; empty ones are ignored.
            if (childHandler.SplitImage < 1)
            {
                ProjectTypePaneSite.ClearTextFile(childHandler);
                return;
            }
            var item = new ControlConverterPaneSite(childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile(childHandler);
            var item1 = parentQuery;
            if (null != item1)
                item1(this, item);
        }

        /// <summary>
        /// Fires when Power Up Mode Settings change.
        /// </summary>
        public event EventHandler<ControlConverterPaneSite> dataCache;

        /// <summary>
        /// Notification of Power Up Mode Settings change.
        /// </summary>
        /// <param name="childHandler">Power up mode settings</param>
        internal void FreeDrive(ProjectTypePaneSite childHandler)
        {
            // Power up messages are accepted at any non-empty length, the same rule as generator
            // state.
            if (childHandler.SplitImage < 1)
            {
                ProjectTypePaneSite.ClearTextFile(childHandler);
                return;
            }
            var item = new ControlConverterPaneSite(childHandler.CloneTextFile);
            ProjectTypePaneSite.ClearTextFile(childHandler);
            var item1 = dataCache;
            if (null != item1)
                item1(this, item);
        }

        /// <summary>
        /// Combines two sets of frame rates.
        /// </summary>
        /// <param name="childHandler">accumulated frame rates so far</param>
        /// <param name="sessionPosition">next frame rate in the list</param>
        /// <returns></returns>
        private static eFrameRate CloneTextFile(eFrameRate childHandler, eFrameRate sessionPosition)
        {
            return childHandler | sessionPosition;
        }

        private sealed class ToolboxContextPaneSite
        {
            public eFrameRate childHandler;
            /// <summary>
            /// Used as the FindIndex predicate; it holds the wanted rate so the search needs no
            /// closure.
            /// </summary>
            public bool RebuildNode(eFrameRate childHandler)
            {
                return childHandler == this.childHandler;
            }
        }

        #endregion
    }
}
