/*
 * Discovers KVM cards among FTDI USB devices, keeps one KvmCard object per serial number, and
 * forwards KVM function, GPO and diagnostic commands to those cards. The constructor creates the
 * assigner functions and controls, assigns the card information and proxy information controls by
 * name, and registers the KVMcard console commands. BeginCardDetection then starts a background
 * thread that polls the device list and opens, starts and records each matching card.
 * SearchForCards and USB attach events cut that thread's wait short through a shared flag and an
 * auto-reset event. The cards list is shared between that thread and callers, and Cards hands out
 * a copy taken under cardsLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

using FTD2XX_NET;

using KvmCard;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.FtdiComms;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.KvmCard {
    public class KvmCardManager : Singleton<KvmCardManager> {
        /// <summary>
        /// Only FTDI device nodes whose Description equals this exact string are treated as KVM
        /// cards; every other device on the bus is skipped.
        /// </summary>
        private const string KvmCardDescription = "PRIRORA D122 KVM";
        /// <summary>
        /// Set by BeginCardDetection before the discovery thread starts, and used by that thread on
        /// every scan.
        /// </summary>
        private ActivatorSetRegistryTree deviceBrowser;
        /// <summary>
        /// Set by SearchForCards and cleared by the discovery thread, which then restarts its
        /// back-off with a zero wait.
        /// </summary>
        private bool searchRequested;
        private KvmConnectionsAssignerFunction kvmConnectionsAssignerFunction;
        private KvmControlAssignerFunction kvmControlAssignerFunction;
        private KvmScreenPositionFunction primaryScreenPositionAssignerFunction;
        private KvmScreenPositionFunction secondaryScreenPositionAssignerFunction;
        private KvmCardInformationControl kvmCardInformationAssignerControl;
        private KvmCardFirmwareUpdater kvmCardFirmwareUpdater;
        private readonly UsbEventHandler usbEventHandler = Singleton<UsbEventHandler>.Instance;
        /// <summary>
        /// Guards additions to cards and the copy that Cards returns.
        /// </summary>
        private readonly object cardsLock = new object();
        private readonly List<KvmCard> cards = new List<KvmCard>();
        /// <summary>
        /// Accumulates every GPO set through the GPO command, and the whole collection, not just
        /// the latest pin, is applied to each card.
        /// </summary>
        private readonly GpioCollection gpos = new GpioCollection();
        /// <summary>
        /// Auto-reset: one Set releases one wait of the discovery thread and then clears itself,
        /// while a Set with no waiter stays signalled until the next wait.
        /// </summary>
        private readonly EventWaitHandle searchEvent = new AutoResetEvent(false);

        public KvmCardManager() {
            KvmControlAssignerFunction = new KvmControlAssignerFunction(this);
            PrimaryScreenPositionAssignerFunction = new KvmScreenPositionFunction(0);
            SecondaryScreenPositionAssignerFunction = new KvmScreenPositionFunction(1);
            // The secondary screen position starts out marked invalid, and nothing in this class
            // marks it valid again.
            SecondaryScreenPositionAssignerFunction.SetScreenPositionValid(false);
            KvmConnectionsAssignerFunction = new KvmConnectionsAssignerFunction();
            KvmCardInformationAssignerControl = new KvmCardInformationControl();
            // Binds the card information control, by its id and name, per console, to the audio
            // server function location.
            Assigner.TheAssigner.AssignByName(
                KvmCardInformationAssignerControl.Id,
                AssignerControlLocation.Here,
                "Kvm Card Information",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerFunctionLocation.AudioServer);
            // The proxy control only receives: its DisplayChanged events deliver the server's card
            // list to OnKvmCardProxyInformation.
            var proxyControl = new EventAssignerControl(
                "Kvm Card Proxy Information",
                AssignerRegularity.PerConsole,
                0,
                0);
            proxyControl.DisplayChanged += OnKvmCardProxyInformation;
            Assigner.TheAssigner.AssignByName(
                proxyControl.Id,
                AssignerControlLocation.Here,
                "Kvm Card Proxy Information",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerFunctionLocation.AudioServer);
            KvmCardFirmwareUpdater = new KvmCardFirmwareUpdater();
            RegisterCommands();
            // When AssistantListRegistryTree.DetachBookmark is false, BeginCardDetection starts no
            // thread either, so this trace is the only sign that discovery is off; it is logged as
            // Critical on a console and as Information elsewhere.
            if (!AssistantListRegistryTree.DetachBookmark) {
                var traceType = ProcessUtil.IsOnAConsole ? TraceEventType.Critical : TraceEventType.Information;
                SeverityTraces.SystemEventTrace.TraceEvent(traceType, 0, "No FTDI driver detected. KVM cards will not be discovered.");
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("KvmCardManager", true);

        /// <summary>
        /// These accessors have private setters and are assigned only in the constructor, so
        /// callers always see the same instance of each.
        /// </summary>
        internal KvmConnectionsAssignerFunction KvmConnectionsAssignerFunction {
            get { return kvmConnectionsAssignerFunction; }
            private set { kvmConnectionsAssignerFunction = value; }
        }

        internal KvmControlAssignerFunction KvmControlAssignerFunction {
            get { return kvmControlAssignerFunction; }
            private set { kvmControlAssignerFunction = value; }
        }

        internal KvmScreenPositionFunction PrimaryScreenPositionAssignerFunction {
            get { return primaryScreenPositionAssignerFunction; }
            private set { primaryScreenPositionAssignerFunction = value; }
        }

        internal KvmScreenPositionFunction SecondaryScreenPositionAssignerFunction {
            get { return secondaryScreenPositionAssignerFunction; }
            private set { secondaryScreenPositionAssignerFunction = value; }
        }

        internal KvmCardInformationControl KvmCardInformationAssignerControl {
            get { return kvmCardInformationAssignerControl; }
            private set { kvmCardInformationAssignerControl = value; }
        }

        internal KvmCardFirmwareUpdater KvmCardFirmwareUpdater {
            get { return kvmCardFirmwareUpdater; }
            private set { kvmCardFirmwareUpdater = value; }
        }

        /// <summary>
        /// Returns a list copied under cardsLock, so callers can enumerate it while the discovery
        /// thread adds cards.
        /// </summary>
        public IEnumerable<KvmCard> Cards {
            get {
                lock (cardsLock) {
                    return new List<KvmCard>(cards);
                }
            }
        }

        /// <summary>
        /// Stores the browser, then starts the background discovery thread and subscribes to USB
        /// events only if AssistantListRegistryTree.DetachBookmark is true at the time of this
        /// call.
        /// </summary>
        public void BeginCardDetection(ActivatorSetRegistryTree ftdiDeviceBrowser) {
            deviceBrowser = ftdiDeviceBrowser;
            if (AssistantListRegistryTree.DetachBookmark) {
                var openKvmCardsThread = new Thread(OpenKvmCardsThread) { IsBackground = true, Name = "USB KVM Card Manager OpenKvmCardsThread" };
                ThreadManager.Add(openKvmCardsThread);
                openKvmCardsThread.Start();
                usbEventHandler.AddUSBHandler(OnUsbEvent);
            }
        }

        /// <summary>
        /// The flag is raised before the event is set, so the woken thread scans once, then sees
        /// the flag on its next pass and scans again at once with the back-off reset.
        /// </summary>
        public void SearchForCards() {
            searchRequested = true;
            searchEvent.Set();
        }

        /// <summary>
        /// Handles the card list pushed from the server: any local card with a matching serial
        /// whose Query returns false is shown, and serials with no local card are ignored.
        /// </summary>
        private void OnKvmCardProxyInformation(Object sender, ValueEventArgs e) {
            var kvmCards = e as KvmCardProxyListValueEventArgs;
            if (kvmCards != null) {
                trace.TraceInformation("Received KVM card proxy list from server.");
                foreach (var kvmCard in kvmCards.KvmCardList) {
                    var card = kvmCard;
                    // A copy taken under cardsLock is read, so the discovery thread may add to
                    // the list meanwhile.
                    var liveCard = Cards.FirstOrDefault(c => c.Serial == card.Serial);
                    if (liveCard != null && !liveCard.Query()) {
                        liveCard.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Loops until shutdown, waiting on searchEvent with a back-off and rescanning FTDI devices
        /// each pass; a failed scan or card moves on to the next pass or node without ending the
        /// loop.
        /// </summary>
        private void OpenKvmCardsThread(Object state) {
            ThreadManager.Add();
            // Counts the passes since the last search request and sets the wait length from that
            // count.
            var sameIndex = 0;
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown) {
                if (searchRequested) {
                    searchRequested = false;
                    sameIndex = 0;
                } else {
                    sameIndex++;
                }
                // Worked example: with no request, the first four passes wait up to 5000 ms
                // (sameIndex 1 to 4), then every pass from the fifth waits 30000 ms. After
                // SearchForCards ends a wait, the following pass resets sameIndex to 0 and scans
                // again with no wait, and the 5 s steps start over.
                var interval = (sameIndex == 0) ? 0 :
                    (sameIndex < 5) ? 5000 : 30000;
                // Returns early if searchEvent is set, so a USB attach or a search request ends
                // the wait at once.
                searchEvent.WaitOne(interval);
                try {
                    FTDI.FT_DEVICE_INFO_NODE[] returnedNodes;
                    var detectDevicesStatus = deviceBrowser.DetachBookmark(out returnedNodes);
                    // A failed scan still counts toward the back-off, because continue jumps to
                    // the next loop iteration.
                    if (detectDevicesStatus != FTDI.FT_STATUS.FT_OK) {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "OpenKvmCardsThread: Failed to detect devices with {0}", detectDevicesStatus);
                        continue;
                    }
                    foreach (var returnedNode in returnedNodes) {
                        if (returnedNode == null || returnedNode.Description != KvmCardDescription) {
                            continue;
                        }
                        var serial = returnedNode.SerialNumber;
                        // A card whose object exists but whose Connection is null is reopened
                        // below rather than skipped.
                        if (cards.Any(c => c.Serial == serial && c.Connection != null)) {
                            trace.TraceEvent(TraceEventType.Verbose, 0,
                                "OpenKvmCardsThread: {0} already discovered and online", serial);
                            continue;
                        }

                        var connection = OpenNewKvmCardConnection(serial);
                        if (connection == null) {
                            trace.TraceEvent(TraceEventType.Information, 0,
                                "OpenKvmCardsThread: Failed to open FTDI connection to {0}",
                                serial);
                            continue;
                        }
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "OpenKvmCardsThread: Opened FTDI connection to {0}", serial);
                        // If the card does not start, its connection is closed, and because no
                        // card with that serial is recorded as connected, a later pass tries it
                        // again.
                        if (!KvmCard.StartKvmCard(connection)) {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "OpenKvmCardsThread: Failed to start KVM Card {0}", serial);
                            connection.Close();
                            continue;
                        }
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "OpenKvmCardsThread: KVM card {0} started", serial);
                        SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                            "OpenKvmCardsThread: KVM card {0} started", serial);
                        // Reuses the existing object for a known serial, so the same KvmCard
                        // instance survives reconnection; only new serials are added, under the
                        // lock.
                        var kvmCard = cards.FirstOrDefault(c => c.Serial == serial) ??
                                      AddKvmCard(serial);
                        kvmCard.OpenConnection(connection, returnedNode.Description);
                        // Has no effect until the information control has been prepared.
                        KvmCardInformationAssignerControl.SendKvmCardList();
                    }
                } catch (Exception ex) {
                    trace.TraceEvent(TraceEventType.Error, 0, "OpenKvmCardsThread: Exception: {0}", ex);
                    // Exceptions are logged and end the thread only when the process is set to
                    // terminate on unhandled exceptions; otherwise the loop carries on.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an open, flushed connection, or null after closing a connection that failed to
        /// open.
        /// </summary>
        private static PRIRORA.TempestSerialProtocol.Connection OpenNewKvmCardConnection(string serial) {
            trace.TraceEvent(TraceEventType.Information, 0, "OpenNewKvmCardConnection " + serial);
            var connection = new PRIRORA.TempestSerialProtocol.Connection(serial, new FtdiCommsDriver());
            if (!connection.Open()) {
                connection.Close();
                trace.TraceEvent(TraceEventType.Error, 0,
                    "OpenNewKvmCardConnection: Failed to open new connection " + serial);
                return null;
            }
            // The one-second pause comes before Flush, so the flush covers whatever arrived during
            // that second.
            Thread.Sleep(1000);
            connection.Flush();
            return connection;
        }

        private KvmCard AddKvmCard(string serial) {
            var ft = new KvmCard(serial);
            // Adding under cardsLock keeps a concurrent Cards copy from seeing the list
            // mid-change.
            lock (cardsLock) {
                cards.Add(ft);
            }
            return ft;
        }

        private void OnUsbEvent(Object sender, EventArrivedEventArgs e) {
            // Only attach events trigger a search; all other USB event types are ignored here.
            if (usbEventHandler.GetEventType(e) != UsbEventHandler.eEventType.Attach) {
                return;
            }
            SearchForCards();
        }

        /// <summary>
        /// Registers the KVMcard command level with the interpreter, and every command's handler is
        /// a method of this class.
        /// </summary>
        private void RegisterCommands() {
            var tagsCmdInfo = new CmdLevel("KVMcard", "KVM Card commands");
            tagsCmdInfo.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpo, new MandatoryArgument("num", "GPO number"), new MandatoryArgument("state", "0 or 1")));
            tagsCmdInfo.AddCmd(new Cmd("RGpi", "Request Gpi Data", RequestGpiData));
            tagsCmdInfo.AddCmd(new Cmd("KVM", "Set the four KVM address bits", SetKvmAddressBits,
                new MandatoryArgument("add0", "Address bit 0"), new MandatoryArgument("add1", "Address bit 1"),
                new MandatoryArgument("add2", "Address bit 2"), new MandatoryArgument("add3", "Address bit 3")));
            tagsCmdInfo.AddCmd(new Cmd("KVMFunction", "Set the KVM address bits based on the function number 0-15", SetKvmFunctionNumber,
                new MandatoryArgument("function", "The KVM function number 0-15 as found in the mode table at the back of the circuit diagram")));
            tagsCmdInfo.AddCmd(new Cmd("Versions", "Show the KVM card firmware current and required versions", ShowVersions));
            tagsCmdInfo.AddCmd(new Cmd("Update", "Update the KVM card firmware", UpdateFirmware, new OptionalArgument("filename", "Full file path of file to use")));
            tagsCmdInfo.AddCmd(new Cmd("SendProgEmuCmd", "Sends a USB_PROG_EMU_CMD message to the KVM card", SendProgEmuCmd,
                new MandatoryArgument("VncProgSel", "VncProgSel value")));
            tagsCmdInfo.AddCmd(new Cmd("RequestKvmStates", "Shows a bitmask of the connected inputs and the current KvmFunction",
                RequestKvmStates));
            Singleton<Interp>.Instance.AddCmd(tagsCmdInfo);
        }

        private void RequestKvmStates() {
            foreach (var kvmCard in cards) {
                kvmCard.SendKvmStatusRequest();
            }
        }

        /// <summary>
        /// Displays receive the requested value unchanged, while cards receive the converted one. A
        /// value the conversion rejects throws after the displays have been sent it and before any
        /// card is.
        /// </summary>
        public void SetKvmFunction(KvmFunctions kvmFunction) {
            trace.TraceInformation("Send KVM value back to displays");
            KvmControlAssignerFunction.SendToDisplays(EnumValueEventArgs<KvmFunctions>.GetEnumValueEventArgs(kvmFunction));
            var kvmCardFunction = ConvertToKvmCardFunction(kvmFunction);
            trace.TraceInformation("KVM Manager converted {0} to {1} for the kvm card", kvmFunction, kvmCardFunction);
            foreach (var kvmCard in Cards) {
                // Each card is tried separately, so a failure on one card is logged and the
                // remaining cards still get the function.
                try {
                    kvmCard.SendSingleGpPinMessage(kvmCardFunction);
                }
                catch (Exception ex) {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to set KVM function. {0}", ex);
                }
            }
        }

        /// <summary>
        /// Rewrites eight functions so the card receives only the eight pass-through forms:
        /// Internal2 on the left becomes Internal1, and Internal1 on the right becomes Internal2.
        /// For example, Internal2LeftInternal1Right becomes Internal1LeftInternal2Right, and
        /// AuxScreenLeftInternal1Right becomes AuxScreenLeftInternal2Right. Any unlisted value
        /// throws.
        /// </summary>
        private KvmFunctions ConvertToKvmCardFunction(KvmFunctions kvmFunction) {
            switch (kvmFunction) {
                case KvmFunctions.Internal2LeftAuxScreenRight: return KvmFunctions.Internal1LeftAuxScreenRight;
                case KvmFunctions.Internal2LeftUserPc1WithTouchRight: return KvmFunctions.Internal1LeftUserPc1WithTouchRight;
                case KvmFunctions.Internal2LeftUserPc2WithTouchRight: return KvmFunctions.Internal1LeftUserPc2WithTouchRight;
                case KvmFunctions.AuxScreenLeftInternal1Right: return KvmFunctions.AuxScreenLeftInternal2Right;
                case KvmFunctions.UserPc1WithTouchLeftInternal1Right: return KvmFunctions.UserPc1WithTouchLeftInternal2Right;
                case KvmFunctions.UserPc2WithTouchLeftInternal1Right: return KvmFunctions.UserPc2WithTouchLeftInternal2Right;
                case KvmFunctions.Internal2LeftInternal1RightExtPc1: return KvmFunctions.Internal1LeftInternal2RightExtPc1;
                case KvmFunctions.Internal2LeftInternal1Right: return KvmFunctions.Internal1LeftInternal2Right;
                case KvmFunctions.Internal1LeftInternal2Right:
                case KvmFunctions.Internal1LeftAuxScreenRight:
                case KvmFunctions.Internal1LeftUserPc1WithTouchRight:
                case KvmFunctions.Internal1LeftUserPc2WithTouchRight:
                case KvmFunctions.UserPc2WithTouchLeftInternal2Right:
                case KvmFunctions.Internal1LeftInternal2RightExtPc1:
                case KvmFunctions.AuxScreenLeftInternal2Right:
                case KvmFunctions.UserPc1WithTouchLeftInternal2Right:
                    return kvmFunction;
                default: throw new ArgumentOutOfRangeException("kvmFunction");
            }
        }

        public void SetConnectedInputs(KvmDisplayConnections connectedDisplays) {
            var args = EnumValueEventArgs<KvmDisplayConnections>.GetEnumValueEventArgs(connectedDisplays);
            // Only the displays are told which inputs are connected; no card is sent anything
            // here.
            KvmConnectionsAssignerFunction.SendToDisplays(args);
            // The secondary screen page would be shown only when dual displays are reported, but
            // NetworkTypes retires that bit (Internal3, obsolete as an error: the hardware does not
            // report the secondary screen correctly), so it stays as the constructor set it, hidden.
        }

        /// <summary>
        /// Parses num and state as integers; a state of 0 clears the pin and any other number sets
        /// it. Parse errors are printed and then rethrown to the caller.
        /// </summary>
        private void SetGpo(UserArgumentValues args) {
            try {
                string num;
                args.GetValueForArgument("num", out num);
                string state;
                args.GetValueForArgument("state", out state);
                var gpoNum = Convert.ToInt32(num);
                var gpoState = Convert.ToInt32(state);
                // For example, GPO 3 1 records pin 3 as Set, and GPO 3 0 records it as NotSet.
                var g = new Gpio(gpoNum, gpoState == 0 ? Gpio.State.NotSet : Gpio.State.Set);
                gpos.AddGpio(g);
                foreach (var kvmCard in Cards) {
                    kvmCard.Paths.ApplyOutputStates(gpos);
                }
            } catch (Exception e) {
                Console.WriteLine("KvmCardManager.SetGpo: Exception {0}", e);
                throw;
            }
        }

        private void RequestGpiData() {
            foreach (var kvmCard in cards) {
                // Calling Select(true) on each card is how this command requests GPI data.
                kvmCard.Select(true);
            }
        }

        private void SetKvmAddressBits(UserArgumentValues args) {
            bool a0;
            args.GetBoolValueForArgument("add0", out a0);
            bool a1;
            args.GetBoolValueForArgument("add1", out a1);
            bool a2;
            args.GetBoolValueForArgument("add2", out a2);
            bool a3;
            args.GetBoolValueForArgument("add3", out a3);
            // Packs add3 to add0 into a 4-bit number with add0 as the lowest bit. For example,
            // add0 and add2 true with the others false give 1 | 4 = 5, which is cast to
            // KvmFunctions and then converted in SetKvmFunction.
            var val = (a3 ? 1 << 3 : 0) | (a2 ? 1 << 2 : 0) | (a1 ? 1 << 1 : 0) | (a0 ? 1 << 0 : 0);
            SetKvmFunction((KvmFunctions)val);
        }

        private void SetKvmFunctionNumber(UserArgumentValues args) {
            byte functionNumber;
            args.GetDecimalByteValueForArgument("function", out functionNumber);
            // The byte type already rules out negative values, so only values above 15 are
            // rejected before the number is cast directly to KvmFunctions.
            if (functionNumber > 15) {
                Console.WriteLine("Only values from 0 to 15 are valid");
                return;
            }
            SetKvmFunction((KvmFunctions)functionNumber);
        }

        private void ShowVersions() {
            Console.WriteLine("KVM Card Current Version: {0}, Required Version {1}", KvmCardFirmwareUpdater.CurrentVersion, KvmCardFirmwareUpdater.RequiredVersion);
        }

        private void UpdateFirmware(UserArgumentValues args) {
            string fileName;
            args.GetValueForArgument("filename", out fileName);
            Console.WriteLine("Updating KVM card firmware");
            // OnUpdateProgress is passed as the progress callback, so the updater's progress
            // reports are printed to the console.
            KvmCardFirmwareUpdater.UpdateFirmware(fileName, OnUpdateProgress);
        }

        private static void OnUpdateProgress(bool inProgress, string message, int percent) {
            Console.WriteLine("in progress {0}, '{1}' ({2}%)", inProgress, message, percent);
        }

        private void SendProgEmuCmd(UserArgumentValues args) {
            byte vncProgSel;
            args.GetDecimalByteValueForArgument("VncProgSel", out vncProgSel);
            // The parsed byte is sent unchanged to every card in the list.
            foreach (var kvmCard in cards) {
                kvmCard.SendKvmCardCommandDisplayState(vncProgSel);
            }
        }
    }
}
