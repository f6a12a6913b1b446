/*
 * Keeps the clock-source request and the sample rate that go to the DSP, and turns DSP replies
 * about them into notifications. Requests enter through either PublishDockingPane overload: the
 * SyncSource one maps the source to an integer code, the non-null fields are stored under
 * keywordsPosition, and AllocateCommand sends the whole request. Assigning FormatQueue stores the
 * rate and sends it through AllocateNode. Replies registered for id 54 arrive in FormatDomain,
 * which parses them; when the actual rate or clock changes it raises rootWrapper or hands a
 * WindowStream to every ReferenceProvider added with SearchConfig. DetachBuilder resends both
 * stored requests, skipping any that are incomplete.
 */
using DspIO;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace AudioEngine
{
    // used to create a BW_Msg to send to the DSP when there is new settings from the editor
    public class CommandService
    {
        public const UInt32 urlList = 0xFFFFFFFF;
        /// <summary>
        /// Upper clamp used in QuotePackage when the unsigned subinput becomes an Int32, so values
        /// above Int32.MaxValue do not wrap to negative numbers.
        /// </summary>
        public const Int32 cancelInitialized = 0x7FFFFFFF;
        public const Int32 parentVersion = -1;
        /// <summary>
        /// Integer codes for clock sources, sent to and received from the DSP; userDataCollection
        /// maps each SyncSource to one of them, and the switches in AllocateCommand and
        /// QuotePackage use the codes to pick which input value goes with the source.
        /// </summary>
        public const Int32 childUrl = 0;
        public const Int32 userDataID = 1;
        public const Int32 categoryID = 2;
        public const Int32 keywordsCount = 3;
        public const Int32 queryCache = 4;
        public const Int32 containerCollection = 5;
        public const Int32 categoryEnabled = 6;
        public const Int32 lineList = 7;
        public const Int32 namesLength = 8;
        public const Int32 userDataInitialized = 10;

        /// <summary>
        /// Signature of rootWrapper; the argument carries the actual sample rate from the latest
        /// reply.
        /// </summary>
        public delegate void AssemblyStream(ControlHelper sampleRateData);

        /// <summary>
        /// Receiver of clock-state updates; QuotePackage calls each one added with SearchConfig
        /// when the actual clock changes, and again whenever a new receiver is added and the clock
        /// is already known.
        /// </summary>
        public interface ReferenceProvider
        {
            void ExtractOptions(WindowStream urlList);
        }

        private static readonly SeverityTraceSource variableCollection = new SeverityTraceSource("ClockControl", true);

        /// <summary>
        /// Guards the requested clock fields and rootWindow; the reply side uses outputList
        /// instead, so sending a request does not hold the reply-side lock.
        /// </summary>
        protected Object keywordsPosition = new object();
        private readonly OptionsSerializer rootValues;
        /// <summary>
        /// Requested sample rate; -1 means none set yet, which DetachBuilder checks before
        /// resending.
        /// </summary>
        private Double rootWindow = -1;
        /// <summary>
        /// Requested clock-source code, one of the constants above; -1 means unset.
        /// </summary>
        private Int32 filterInitialized = -1;
        /// <summary>
        /// Subinput sent with code 6 (categoryEnabled), but only when the last SyncSource request
        /// was AutoSelect.
        /// </summary>
        private Int32 userData;
        /// <summary>
        /// Per-source inputs, each -1 until set: uriToken goes with code 5, handlerCollection with
        /// 6, wrapperLength with 7 and nodePosition with 10.
        /// </summary>
        private Int32 uriToken = -1;
        private Int32 handlerCollection = -1;
        private Int32 wrapperLength = -1;
        private Int32 nodePosition = -1;
        /// <summary>
        /// Guards nextWrapper and the reply-side state below.
        /// </summary>
        private readonly Object outputList = new Object();
        private readonly List<ReferenceProvider> nextWrapper = new List<ReferenceProvider>();

        /// <summary>
        /// Last actual sample rate from a reply; null until the first reply arrives.
        /// </summary>
        private Double? colorList;
        /// <summary>
        /// Last actual clock source code, input and subinput from replies; QuotePackage sends
        /// nothing while the source or the input is still null.
        /// </summary>
        private Int32? nextFont;
        private Int32? syncObjectInitialized;
        private UInt32? lockSet;
        /// <summary>
        /// True when the most recent SyncSource request was AutoSelect; calls that pass no source
        /// leave it unchanged.
        /// </summary>
        private Boolean lastOptions;
		
        /// <summary>
        /// Registers FormatDomain for reply id 54 and subscribes to rate changes on the GroupList;
        /// the FormatQueue assignment sends the current rate right away.
        /// </summary>
        internal CommandService(OptionsSerializer urlList, GroupList cancelInitialized)
        {
            rootValues = urlList;
            rootValues.RemoveResource(54, new EditorConverter.EmulatorList(FormatDomain));
            cancelInitialized.currentKeywords += DeleteToolbox;
            FormatQueue = cancelInitialized.ToggleTextFile.Rate();
        }

        /// <summary>
        /// SyncSource to DSP code; WindowStream searches it in reverse. AutoSelect has no entry
        /// because PublishDockingPane turns it into Blacklight first, and WordClock and Ocp map to
        /// 8 and 7.
        /// </summary>
        private static readonly Dictionary<SyncSource, Int32> userDataCollection = new Dictionary<SyncSource, Int32>
        {
            { SyncSource.BuiltIn, childUrl },
            { SyncSource.Rensavia, userDataID },
            { SyncSource.SpdifElectrical, categoryID },
            { SyncSource.SpdifOptical, keywordsCount },
            { SyncSource.LtcInput, queryCache },
            { SyncSource.Madi, containerCollection },
            { SyncSource.Blacklight, categoryEnabled },
            { SyncSource.WordClock, namesLength },
            { SyncSource.Ocp, lineList },
            { SyncSource.VideoBlackBurst, userDataInitialized },
        };

        /// <summary>
        /// Handler for GroupList.currentKeywords; it re-reads the rate from the sender and sends it
        /// through the FormatQueue setter, and ignores senders of any other type.
        /// </summary>
        private void DeleteToolbox(Object urlList, EventArgs cancelInitialized)
        {
            if (urlList is GroupList)
            {
                FormatQueue = (urlList as GroupList).ToggleTextFile.Rate();
            }
        }

        /// <summary>
        /// Builds and sends the clock request as source code, then input, then subinput. For
        /// sources the switch does not list, the input stays 0 and the subinput stays
        /// UInt32.MaxValue.
        /// </summary>
        public void AllocateCommand(BuilderOptions urlList)
        {
            var parentVersion = ConfigQueue.UnregisterEditor(52, 128);
            var childUrl = 0;
            var userDataID = UInt32.MaxValue;
            
            switch (filterInitialized)
            {
                case containerCollection:
                    childUrl = uriToken;
                    break;
                case categoryEnabled:
                    childUrl = handlerCollection;
                    // -1 cast to UInt32 equals UInt32.MaxValue, so outside auto-select the
                    // subinput is the same as the default.
                    userDataID = (UInt32) (lastOptions ? userData : -1);
                    break;
                case lineList:
                    childUrl = wrapperLength;
                    break;
                case userDataInitialized:
                    childUrl = nodePosition;
                    break;
                case queryCache:
                    // In broadcast-family builds, LtcInput (4) and SpdifOptical (3) requests are
                    // sent as source 10, with the original code as the input. The rewrite goes
                    // into the filterInitialized field, not a local, so later sends use source 10
                    // with nodePosition as the input.
                    if (Options.Options.IsBroadcastFamily)
                    {
                        filterInitialized = userDataInitialized;
                        childUrl = queryCache;
                    }
                    break;
                case keywordsCount:
                    if (Options.Options.IsBroadcastFamily)
                    {
                        filterInitialized = userDataInitialized;
                        childUrl = keywordsCount;
                    }
                    break;
            }

            // This write order fixes the position of each value in the message; the log labels
            // mark them as the requested source, input and subinput.
            parentVersion.DisconnectDialog(filterInitialized);
            variableCollection.TraceEvent(TraceEventType.Information, 0, @"tx Requested Clock Source: {0}", filterInitialized);
            parentVersion.DisconnectDialog(childUrl);
            variableCollection.TraceEvent(TraceEventType.Information, 0, @"tx Requested Clock Input: {0}", childUrl);
            parentVersion.RebuildImage(userDataID);
            variableCollection.TraceEvent(TraceEventType.Information, 0, @"tx Requested Clock Subinput: {0}", userDataID);
            urlList.DeleteToolbox(parentVersion, false);
        }

        /// <summary>
        /// Stores only the non-null arguments, so a caller can change one field without resetting
        /// the others, then sends the full request while still holding keywordsPosition. The
        /// arguments are, in order: the source code, the input for code 5, the input for 6, the
        /// input for 7, the subinput for 6 and the input for 10.
        /// </summary>
        internal void PublishDockingPane(Int32? urlList = null, Int32? cancelInitialized = null, 
            Int32? parentVersion = null, Int32? childUrl = null, Int32? userDataID = null, 
            Int32? categoryID = null)
        {
            var gridLayout = false;
            Monitor.Enter(keywordsPosition, ref gridLayout);
            try
            {
                if (urlList != null)
                {
                    filterInitialized = urlList.Value;  
                }

                if (cancelInitialized != null)
                {
                    uriToken = cancelInitialized.Value;
                }
                
                if (parentVersion != null)
                {
                    handlerCollection = parentVersion.Value;
                }
                if (childUrl != null)
                {
                    wrapperLength = childUrl.Value;
                }
                
                if (userDataID != null)
                {
                    userData = userDataID.Value;
                }
                
                if (categoryID != null)
                {
                    nodePosition = categoryID.Value;
                }

                AllocateCommand(rootValues);
            }
            finally
            {
                if (gridLayout)
                {
                    Monitor.Exit(keywordsPosition);
                }
            }
        }

        /// <summary>
        /// Example: AutoSelect sets lastOptions to true and becomes Blacklight, code 6, so
        /// AllocateCommand sends handlerCollection as the input and userData as the subinput. A
        /// source with no dictionary entry is logged and leaves the stored source unchanged, but
        /// the other arguments are still stored and a request is still sent. lastOptions is written
        /// before the lock is taken.
        /// </summary>
        public void PublishDockingPane(SyncSource? urlList = null,
            Int32? cancelInitialized = null, Int32? parentVersion = null, Int32? childUrl = null,
            Int32? userDataID = null, Int32? categoryID = null)
        {
            Int32? dspSyncSource = null;

            lastOptions = urlList != null ? urlList.Value == SyncSource.AutoSelect : lastOptions;
            
            if (urlList != null)
            {
                if (urlList.Value.Equals(SyncSource.AutoSelect))
                {
                    urlList = SyncSource.Blacklight;
                }
                var key = urlList.Value;
                var result = 0;
                if (userDataCollection.TryGetValue(key, out result))
                {
                    dspSyncSource = result; 
                }
                else
                {
                    variableCollection.TraceEvent(TraceEventType.Error, 0, @"Failed to find DSP value to send for sync source {0}", urlList.Value);
                }
            }

            PublishDockingPane(dspSyncSource, cancelInitialized, parentVersion, childUrl, userDataID, categoryID);
        }

        /// <summary>
        /// Puts rootWindow into a message from ConfigQueue.UnregisterEditor(50, 128) and sends it
        /// to the given target.
        /// </summary>
        public void AllocateNode(BuilderOptions urlList)
        {
            var parentVersion = ConfigQueue.UnregisterEditor(50, 128);

            parentVersion.ExtractBuilder(rootWindow);
            urlList.DeleteToolbox(parentVersion, false);
        }

        /// <summary>
        /// Requested sample rate, read and written under keywordsPosition; each assignment stores
        /// the value and sends one message, even when the value has not changed.
        /// </summary>
        public Double FormatQueue
        {
            get
            {
                Double sampleRate;
                var gridLayout = false;
                Monitor.Enter(keywordsPosition, ref gridLayout);
                try
                {
                    sampleRate = rootWindow;
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(keywordsPosition);
                    }
                }
                return sampleRate;
            }
            set
            {
                var gridLayout = false;
                Monitor.Enter(keywordsPosition, ref gridLayout);
                try
                {
                    rootWindow = value;
                    AllocateNode(rootValues);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(keywordsPosition);
                    }
                }
            }
        }
        
        /// <summary>
        /// Resends the stored requests to the given target and skips each part that is incomplete.
        /// Example: source 5 with uriToken still -1 skips the clock request, and rootWindow of -1
        /// skips the rate. The fields are read without taking keywordsPosition.
        /// </summary>
        public void DetachBuilder(BuilderOptions urlList)
        {
            if (filterInitialized != -1 && 
                (filterInitialized != containerCollection || uriToken != -1) && 
                (filterInitialized != categoryEnabled || handlerCollection != -1) &&
                (filterInitialized != lineList || wrapperLength != -1) &&
                (filterInitialized != userDataInitialized || nodePosition != -1))
            {
                AllocateCommand(urlList);
            }
            if (rootWindow != -1)
            {
                AllocateNode(urlList);
            }
        }
        /// <summary>
        /// Adds a receiver and at once pushes the current clock state to all receivers, earlier
        /// ones included; Monitor is reentrant, so QuotePackage can take outputList again on the
        /// same thread.
        /// </summary>
        public void SearchConfig(ReferenceProvider urlList)
        {
            var gridLayout = false;
            Monitor.Enter(outputList, ref gridLayout);
            try
            {
                nextWrapper.Add(urlList);
                QuotePackage();
            }
            finally
            {
                if (gridLayout)
                {
                    Monitor.Exit(outputList);
                }
            }
        }

        /// <summary>
        /// Raises rootWrapper with the last actual sample rate, if a reply has brought one.
        /// </summary>
        private void RemoveResource()
        {
            var gridLayout = false;
            Monitor.Enter(outputList, ref gridLayout);
            try
            {
                if (colorList != null)
                {
                    TestMethod(new ControlHelper(colorList.Value));
                }
            }
            finally
            {
                if (gridLayout)
                {
                    Monitor.Exit(outputList);
                }
            }
        }

        public event AssemblyStream rootWrapper;
        /// <summary>
        /// Copies the delegate to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave it null.
        /// </summary>
        private void TestMethod(ControlHelper urlList)
        {
            var handler = rootWrapper;
            if (handler != null)
            {
                handler(urlList);
            }
        }

        /// <summary>
        /// Builds one WindowStream from the actual clock state and passes it to every receiver.
        /// Only the input slot that matches the source code gets the actual input, and the others
        /// are 0; for example, source 7 fills only the second slot.
        /// </summary>
        private void QuotePackage()
        {
            var gridLayout = false;
            Monitor.Enter(outputList, ref gridLayout);
            try
            {
                if (nextWrapper.Any() && nextFont != null && syncObjectInitialized != null)
                {
                    var nodeRenderer =
                        nextFont == containerCollection ? syncObjectInitialized.Value : 0;
                    var referenceProcessor =
                        nextFont == lineList ? syncObjectInitialized.Value : 0;
                    var elementTextKeyIndex =
                        nextFont == categoryEnabled ? syncObjectInitialized.Value : 0;
                    var propertyItemData =
                        nextFont == userDataInitialized ? syncObjectInitialized.Value : 0;
                    var containerEntry = 0;
                    if (lockSet != null)
                    {
                        // Example: 0xFFFFFFFF, which is stored when CanLockToMadiOverBlacklight is
                        // false, is above the clamp and becomes 2147483647.
                        containerEntry = lockSet.Value <= cancelInitialized ? (Int32) lockSet.Value : cancelInitialized;
                    }
					
                    foreach (var o in nextWrapper)
                    {
                        // The subinput goes into the ActualMadiPort slot, and BlacklightSource is
                        // always AutoSelect.
                        o.ExtractOptions(new WindowStream(nextFont.Value, nodeRenderer,
                            referenceProcessor, elementTextKeyIndex, containerEntry,
                            propertyItemData, SyncSource.AutoSelect));
                    }
                }
            }
            finally
            {
                if (gridLayout)
                {
                    Monitor.Exit(outputList);
                }
            }
        }

        /// <summary>
        /// Handler for reply id 54. The fields are read one after another, so this read order must
        /// match the reply: required rate, actual rate, required source, input and subinput, then
        /// actual source, input and subinput. The required values are only logged; the actual ones
        /// drive the notifications.
        /// </summary>
        private void FormatDomain(OptionsCollection urlList)
        {
            if (rootValues.FormatDomain(urlList.DeleteToolbox))
            {
                var varientTypeBoolObject = urlList.ExitIcon();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Required Sample Rate: {0}", varientTypeBoolObject);
                var outSampleRate = urlList.ExitIcon();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Actual Sample Rate: {0}", outSampleRate);
                var varientTypeBoolObject2 = urlList.RemoveResource();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Required Clock Source: {0}", varientTypeBoolObject2);
                var varientTypeBoolObject3 = urlList.RemoveResource();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Required Clock Input: {0}", varientTypeBoolObject3);
                var clockSubinput = urlList.TestMethod();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Required Clock Subinput: {0}", clockSubinput);
                var handle = urlList.RemoveResource();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Actual Clock Source: {0}", handle);
                var actualClockInput = urlList.RemoveResource();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Actual Clock Input: {0}", actualClockInput);
                var actualClockSubinput = urlList.TestMethod();
                variableCollection.TraceEvent(TraceEventType.Information, 0, @"rx Actual Clock Subinput: {0}", actualClockSubinput);
                urlList.FormatQueue();
                // Because of the null test, the first reply always notifies; later replies notify
                // only when the rate changes.
                if (outSampleRate != colorList || colorList == null)
                {
                    colorList = outSampleRate;
                    RemoveResource();
                }
                // A subinput change counts only when CanLockToMadiOverBlacklight is set; otherwise
                // lockSet is fixed at 0xFFFFFFFF, which receivers see as 2147483647 after the
                // clamp.
                if (handle != nextFont || nextFont == null ||
                    actualClockInput != syncObjectInitialized || syncObjectInitialized == null ||
                    (Options.Options.CanLockToMadiOverBlacklight &&
                     (actualClockSubinput != lockSet || lockSet == null)))
                {
                    nextFont = handle;
                    syncObjectInitialized = actualClockInput;
                    lockSet = (Options.Options.CanLockToMadiOverBlacklight)
                        ? actualClockSubinput
                        : unchecked ((UInt32) (-1));
                    QuotePackage();
                }
            }
        }

        /// <summary>
        /// Helper class that abstracts access to configuration replies
        /// </summary>
        public class ControlHelper
        {
            public ControlHelper(Double urlList)
            {
                ActualSampleRate = urlList;
            }

            public Double ActualSampleRate
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Snapshot of the actual clock state passed to ReferenceProvider.ExtractOptions; its
        /// properties cannot change after construction.
        /// </summary>
        public class WindowStream
        {
            public WindowStream(Int32 urlList, Int32 cancelInitialized,
                                Int32 parentVersion, Int32 childUrl, Int32 userDataID, Int32 categoryID, SyncSource keywordsCount = SyncSource.AutoSelect)
            {
                // Maps the code back through the first dictionary entry with that value. Example:
                // 8 gives WordClock; 9 has no entry, so the result is BuiltIn and an error is
                // logged. Code 0 also gives BuiltIn, but without the error.
                ActualClockSource = userDataCollection.ContainsValue(urlList) ? userDataCollection.First(userDataCollectionTestElement => userDataCollectionTestElement.Value == urlList).Key : SyncSource.BuiltIn;
                if (ActualClockSource == SyncSource.BuiltIn && !userDataCollection.ContainsValue(urlList))
                {
                    variableCollection.TraceEvent(TraceEventType.Error, 0, @"Failed to find SyncSource for sync value {0}", urlList);
                }

                ActualClockMadiInput = cancelInitialized;
                ActualClockOcpInput = parentVersion;
                ActualClockBlacklightInput = childUrl;
                ActualMadiPort = userDataID;
                BlacklightSource = keywordsCount;
                ActualVideoFormat = categoryID;
            }

            public SyncSource ActualClockSource { get; private set; }
            public Int32 ActualClockMadiInput { get; private set; }
            public Int32 ActualClockOcpInput { get; private set; }
            public Int32 ActualClockBlacklightInput { get; private set; }
            public Int32 ActualMadiPort { get; private set; }
            public SyncSource BlacklightSource { get; private set; }
            public Int32 ActualVideoFormat { get; private set; }
        }
    }
}
