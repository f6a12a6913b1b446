/*
 * Drives an auto-switching signal switcher effect. It tracks which effects-rack slots hold an
 * auto-switch signal detector, lets each instance's rack-slot control pick one, and moves the
 * switcher between input A and input B as signal-presence reports arrive. Slot names and slot
 * contents live in static tables. SaveConnection sets up the assigner display events that fill
 * them, and instances rebuild their detector link, switch legends and switch validity when those
 * tables or the selected slot change. A signal change is routed at once, and later changes are
 * held back by a 100 ms timer. Smaller helpers cache per-format-component output slots, hold the
 * bidirectional and channel-count settings, and map the two input types to route names and
 * destination legs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AssignerLib.XmlInterface;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.EffectLib;
using PRIRORA.AudioServer.EffectLib.DataImmutabliser;
using PRIRORA.AudioServer.MixBoundary;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.ExtensionMethods;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.Paths;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.SystemStartSequencerClientLib;
using PRIRORA.UtilsLib;
using ConfigurationSnapshotKey = PRIRORA.AudioServer.DirectoryUtils.ConfigurationSnapshotKey;

namespace PRIRORA.AudioServer.EffectsRackLib.Effect.SignalSwitcherAutoSwitch
{
    /// <summary>
    /// Caches the output slot number for each format component, found in the path formatters of one
    /// regularity. The whole cache is dropped whenever a formatter, its processing blocks or the
    /// path-number map change, so the next lookup scans again.
    /// </summary>
    internal class IconInvoker
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ToneOutputSlotReporter");

        /// <summary>
        /// First component of the mono format, used as the fallback when a component is null or has
        /// no matching stream, so a lookup still yields a slot.
        /// </summary>
        private static readonly FormatComponent monoComponent =
            StandardFormats.MonoFormat.FormatComponents.First();

        private readonly AssignerRegularity regularity;
        private readonly TeltanexLoader pathManager;
        private readonly PathNumMapViewerControl mapViewer;
        /// <summary>
        /// Filled lazily by IncreasePlugin and emptied by ClearOutputSlots, both under slotLock,
        /// because change events can clear it while a lookup is running.
        /// </summary>
        private readonly Dictionary<FormatComponent, int> outputSlots = new Dictionary<FormatComponent, int>();
        private readonly object slotLock = new object();

        /// <summary>
        /// If no path manager is found, the constructor returns before attaching any handler, and
        /// FindOutputSlot then skips its scan and uses the fallbacks.
        /// </summary>
        public IconInvoker(AssignerRegularity regularity)
        {
            this.regularity = regularity;
            pathManager = ProcessStack.SelectQueue.OpenFile(regularity);
            if (pathManager == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to find FormattedPathManager for {0}.", regularity);
                PriroraAssert.Assert(false);
                return;
            }

            mapViewer = PathNumMapViewer.TheViewer.GetMapViewerControl(this.regularity);
            if (mapViewer == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to find PathNumMapViewer for {0}.", regularity);
                PriroraAssert.Assert(false);
                return;
            }

            // Subscribes to every regular's formatter, so any path change in this regularity
            // invalidates the cache; a missing formatter is reported but the remaining regulars
            // are still wired.
            foreach (int regular in AssignerRegularityHelper.AllRegulars(this.regularity))
            {
                PathFormatter formatter = pathManager.DeleteStub(regular);
                if (formatter == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to find PathFormatter for {0} {1}.",
                        regularity, regular);
                    PriroraAssert.Assert(false);
                }
                else
                {
                    formatter.lockDisposed += OnFormatterChanged;
                    formatter.FindBuilder.parentFilter += OnBlockChanged;
                    mapViewer.ValueChanged += OnMapViewerChanged;
                }
            }
        }

        /// <summary>
        /// Raised after a clear that removed at least one cached slot, so listeners know to ask
        /// IncreasePlugin for fresh values.
        /// </summary>
        public event EventHandler previousOutput;

        private void OnOutputSlotsChanged()
        {
            previousOutput?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the cached slot for a component, computing and caching it on first request; a
        /// null component is answered with the mono component's slot. The lock stays held during
        /// FindOutputSlot, which may call back here for the mono fallback. Monitor locks are
        /// re-entrant on one thread, so this does not deadlock, and the mono slot is cached as
        /// well.
        /// </summary>
        public int IncreasePlugin(FormatComponent component)
        {
            int slot;
            if (component == null)
            {
                slot = IncreasePlugin(monoComponent);
            }
            else
            {
                lock (slotLock)
                {
                    if (!outputSlots.TryGetValue(component, out slot))
                    {
                        slot = FindOutputSlot(component);
                        outputSlots.Add(component, slot);
                    }
                }
            }

            return slot;
        }

        /// <summary>
        /// Reads and clears under the lock but raises the event after releasing it, so handlers
        /// that call IncreasePlugin do not run inside the lock; clearing an already empty cache
        /// raises nothing.
        /// </summary>
        private void ClearOutputSlots()
        {
            bool hadSlots;
            lock (slotLock)
            {
                hadSlots = outputSlots.Count > 0;
                outputSlots.Clear();
            }

            if (hadSlots)
            {
                OnOutputSlotsChanged();
            }
        }

        /// <summary>
        /// Walks the visible display numbers in order, maps each to a regular and stops at the
        /// first formatter whose format equals the component's parent format. In that formatter,
        /// the first stream carrying the component gives the slot from its output block. If that
        /// formatter has no such stream, or no formatter matches, the mono component's slot is
        /// used, and SILENCE when the component is already mono.
        /// </summary>
        private int FindOutputSlot(FormatComponent component)
        {
            PriroraAssert.Assert(component != null);
            int? slot = null;
            Format format = component.ParentFormat;
            if (pathManager != null)
            {
                foreach (int displayNumber in mapViewer.VisibleDisplayNumbers)
                {
                    int regular;
                    // Display numbers with no regular in the map are skipped rather than reported.
                    if (!mapViewer.DisplayToRegular.TryGetValue(displayNumber, out regular))
                    {
                        continue;
                    }

                    PathFormatter formatter = pathManager.DeleteStub(regular);
                    if (formatter == null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to find PathFormatter for tone regular {0}.",
                            regular);
                    }
                    else if (formatter.SearchMethod() == format)
                    {
                        foreach (EditorStream stream in formatter.QuoteMemory)
                        {
                            if (stream.GetFormatComponent() == component)
                            {
                                ControlInfo outputBlock = stream.ChangeXmlFile();
                                if (outputBlock == null)
                                {
                                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to find output block for {0}.",
                                        stream);
                                    // A matching stream with no output block yields SILENCE, which
                                    // is then cached like a real slot and bypasses the mono
                                    // fallback.
                                    slot = FixedRoutes.SILENCE;
                                }
                                else
                                {
                                    int outputSlot;
                                    outputBlock.ChangeNetwork(out outputSlot, 0);
                                    slot = outputSlot;
                                }

                                break;
                            }
                        }

                        // Ends the display scan at the first formatter with the right format, even
                        // when none of its streams held the component.
                        break;
                    }
                }
            }

            // Example: an unmatched stereo component takes the mono slot, while an unmatched mono
            // component goes straight to SILENCE, which also ends the recursion.
            if (!slot.HasValue && component != monoComponent)
            {
                slot = IncreasePlugin(monoComponent);
            }

            if (!slot.HasValue)
            {
                slot = FixedRoutes.SILENCE;
            }

            return slot.Value;
        }

        private void OnFormatterChanged(PathFormatter formatter)
        {
            ClearOutputSlots();
        }

        /// <summary>
        /// Only a change with no block type at position 0 clears the cache; changes naming a block
        /// type, or at any other position, leave cached slots in place.
        /// </summary>
        private void OnBlockChanged(EditorStream stream, PathLib.Path.ProcessingBlockType? blockType, int position,
            int count)
        {
            if (!blockType.HasValue && position == 0)
            {
                ClearOutputSlots();
            }
        }

        private void OnMapViewerChanged(object sender, EventArgs e)
        {
            ClearOutputSlots();
        }
    }

    /// <summary>
    /// One auto-switching switcher instance. It links to the signal detector of its selected rack
    /// slot, receives presence changes through SignalIsPresentChanged and sets the owner's input B
    /// function to match.
    /// </summary>
    internal class TextFileInvoker : ISignalDetectorAssociate
    {
        // Static fields are guarded by static lock.
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SignalSwitcherAutoSwitch");

        /// <summary>
        /// Last known name of each rack slot as reported by the slot name display control; shared
        /// by all instances.
        /// </summary>
        private static readonly Dictionary<int, string> slotNames = new Dictionary<int, string>();
        /// <summary>
        /// Rack slots currently holding an auto-switch effect, with each slot's DSP owner; a slot
        /// missing from this table has no signal detector.
        /// </summary>
        private static readonly Dictionary<int, SelectionTable> autoSwitchSlots = new Dictionary<int, SelectionTable>();
        private static readonly object staticLock = new object();

        /// <summary>
        /// Short and long legend formats taking rack number and slot-in-rack, used for slots that
        /// hold a detector.
        /// </summary>
        private static readonly FormattedLegendCache slotLegends =
            new FormattedLegendCache(new[] { "R{0}:S{1}", "Rack {0}, Slot {1}" });

        /// <summary>
        /// Formats used only for the selected slot when that slot has no detector.
        /// </summary>
        private static readonly FormattedLegendCache noDetectorLegends = new FormattedLegendCache(new[]
            { "{0}:{1}X", "Rack {0}, Slot {1}\nNO SIGNAL DETECTOR" });

        private static readonly string[] noneLegends = { "None" };

        private static readonly string[] notApplicableLegends = { "N/A" };
        private const string noSignalDetector = "NO SIGNAL DETECTOR";

        // Fired when the name of a rack slot changes
        private static event Action<int> slotNameChanged;

        // Fired when a rack slot gains or loses an auto-switch signal detector
        private static event Action slotContentChanged;

        /// <summary>
        /// Should be called after slot assignments are loaded for signal switcher
        /// </summary>
        public static void SaveConnection()
        {
            // For each rack slot, creates two display controls bound to the remote surface's Name
            // and FXRackSlotContent functions; their DisplayChanged handlers are what fill
            // slotNames and autoSwitchSlots.
            foreach (int slot in AssignerRegularityHelper.AllRegulars(AssignerRegularity.EffectsRackSlots))
            {
                var control = new EventAssignerControl("SignalSwitcher.FxRackSlotName",
                    AssignerRegularity.EffectsRackSlots, slot);
                control.DisplayChanged += OnSlotNameDisplayChanged;
                Assigner.TheAssigner.AssignById(control.Id,
                    new NetworkFunctionId("Name", AssignerRegularity.EffectsRackSlots, slot, 0,
                        AssignerFunctionLocation.RemoteSurface));
                control = new EventAssignerControl("SignalSwitcher.FxRackSlotContent",
                    AssignerRegularity.EffectsRackSlots, slot);
                control.DisplayChanged += OnSlotContentDisplayChanged;
                Assigner.TheAssigner.AssignById(control.Id,
                    new NetworkFunctionId("FXRackSlotContent", AssignerRegularity.EffectsRackSlots, slot, 0,
                        AssignerFunctionLocation.RemoteSurface));
            }
        }

        /// <summary>
        /// Ignores senders from other regularities and values that are not text. The first name
        /// seen for a slot always counts as a change; after that, an ordinal string comparison
        /// decides. The event is raised outside the static lock, and subscribers take that lock
        /// themselves.
        /// </summary>
        private static void OnSlotNameDisplayChanged(object sender, ValueEventArgs args)
        {
            var qkHeader = sender as EventAssignerControl;
            if (qkHeader == null || qkHeader.Regularity != AssignerRegularity.EffectsRackSlots)
                return;

            var valueArgs = args as TextValueEventArgs;
            if (valueArgs == null)
                return;

            int slot = qkHeader.Regular;
            bool changed = false;
            lock (staticLock)
            {
                string cedHeader = valueArgs.TxtValue;
                if (!slotNames.ContainsKey(slot) ||
                    !string.Equals(cedHeader, slotNames[slot]))
                {
                    slotNames[slot] = cedHeader;
                    changed = true;
                }
            }

            if (changed)
            {
                slotNameChanged?.Invoke(slot);
            }
        }

        /// <summary>
        /// A slot reporting the auto-switch type gets a fresh SelectionTable and always signals a
        /// change, even when its owner is the same. Any other type removes the slot and signals a
        /// change only if the slot was present.
        /// </summary>
        private static void OnSlotContentDisplayChanged(object sender, ValueEventArgs args)
        {
            var qkHeader = sender as EventAssignerControl;
            if (qkHeader == null || qkHeader.Regularity != AssignerRegularity.EffectsRackSlots)
                return;

            var valueArgs = args as EffectsRackSlotContentValueEventArgs;
            if (valueArgs == null)
                return;

            int slot = qkHeader.Regular;

            bool exists =
                (valueArgs.EffectsRackType == EffectsRackType.SignalSwitcherAutoSwitch);

            bool changed = false;

            lock (staticLock)
            {
                if (exists)
                {
                    autoSwitchSlots[slot] = new SelectionTable(valueArgs);
                    changed = true;
                }
                else if (autoSwitchSlots.ContainsKey(slot))
                {
                    autoSwitchSlots.Remove(slot);
                    changed = true;
                }
            }

            if (changed)
            {
                slotContentChanged?.Invoke();
            }
        }

        private readonly DirectoryManager owner;
        private readonly FormDesigner inputBFunction;
        private readonly ActivityManager bidirectionalFunction;
        private readonly XmlFileStream rackSlotFunction;

        /// <summary>
        /// One switch function per rack slot plus the dataAvailable entry, keyed by slot number;
        /// UpdateLegends and UpdateValidity rewrite their legends and validity.
        /// </summary>
        private readonly Dictionary<int, RealToSwitch> slotSwitches =
            new Dictionary<int, RealToSwitch>();

        /// <summary>
        /// Debounce timer for signal changes; after construction, it, flipFlopTimerRunning and
        /// selectInputB are read and changed only under switchLock.
        /// </summary>
        private readonly Timer flipFlopTimer;
        private readonly object switchLock = new object();
        private bool flipFlopTimerRunning;
        /// <summary>
        /// Input wanted by the latest signal report; UpdateRoutes copies it into the input B
        /// function.
        /// </summary>
        private bool selectInputB;

        /// <summary>
        /// Stores the rack-slot and bidirectional functions with the owner. Builds one switch per
        /// slot, named from the rack-slot function id plus ".Switch" and the slot number, each
        /// starting with the "None" legend. Then subscribes to the shared static events and runs
        /// the three updates, so the first state reflects tables that SaveConnection has already
        /// filled.
        /// </summary>
        public TextFileInvoker(DirectoryManager owner)
        {
            this.owner = owner;

            inputBFunction = this.owner.InputBFn;
            this.owner.StoreFunction(
                rackSlotFunction = new XmlFileStream(this.owner.Regular, this.owner.AutoSection, this));
            this.owner.StoreFunction(bidirectionalFunction = new ActivityManager(this.owner.Regular));

            foreach (int slot in
                AssignerRegularityHelper.AllRegulars(AssignerRegularity.EffectsRackSlots).Concat(
                    new[] { XmlFileStream.dataAvailable }))
            {
                slotSwitches[slot] = new RealToSwitch(rackSlotFunction.GenericAssignerFunction.Id,
                    rackSlotFunction.GenericAssignerFunction.Id.Name + ".Switch" + slot, noneLegends,
                    slot);
            }

            flipFlopTimer = new Timer(FlipFlopTimerCallback);

            slotContentChanged += OnSlotContentChanged;
            slotNameChanged += OnSlotNameChanged;
            UpdateSignalDetector();
            UpdateLegends();
            UpdateValidity();
        }

        public string Name
        {
            get { return "SignalSwitcher"; }
        }

        public AssignerRegularity Regularity
        {
            get { return owner.Regularity; }
        }

        public int Regular
        {
            get { return owner.Regular; }
        }

        /// <summary>
        /// Value of this instance's rack-slot control, which starts at its default, dataAvailable.
        /// </summary>
        private int SelectedSlot
        {
            get { return rackSlotFunction.CurrentIntValue; }
        }

        /// <summary>
        /// Legends are rebuilt only when the renamed slot is shown by name, meaning a detector slot
        /// or the selected slot; every other slot shows N/A whatever its name. UpdateLegends
        /// re-enters the same lock.
        /// </summary>
        private void OnSlotNameChanged(int slot)
        {
            lock (staticLock)
            {
                if (autoSwitchSlots.ContainsKey(slot) || slot == SelectedSlot)
                {
                    UpdateLegends();
                }
            }
        }

        private void OnSlotContentChanged()
        {
            UpdateSignalDetector();
            UpdateLegends();
            UpdateValidity();
        }

        /// <summary>
        /// Called from the rack-slot function's UpdateHardware, so a new slot selection relinks the
        /// detector and refreshes legends and validity, in the same order as after a slot content
        /// change.
        /// </summary>
        public void ExitConfig()
        {
            UpdateSignalDetector();
            UpdateLegends();
            UpdateValidity();
        }

        /// <summary>
        /// Keeps the slave regularity and only the first slave regular of the slot content; the
        /// arguments must carry at least one slave regular.
        /// </summary>
        private sealed class SelectionTable
        {
            private readonly AssignerRegularity dspOwningRegularity;
            private readonly int dspOwningRegular;

            public SelectionTable(EffectsRackSlotContentValueEventArgs args)
            {
                dspOwningRegularity = args.SlaveRegularity;
                dspOwningRegular = args.SlaveRegulars[0];
            }

            public AssignerRegularity DspOwningRegularity
            {
                get { return dspOwningRegularity; }
            }

            public int DspOwningRegular
            {
                get { return dspOwningRegular; }
            }
        }

        /// <summary>
        /// If the selected slot holds a detector, passes this instance and that slot's DSP owner to
        /// EditorSite.DetachToolbar; otherwise passes only this instance to
        /// EditorSite.SearchDatabase. The static lock keeps the table from changing between the
        /// lookup and the call.
        /// </summary>
        private void UpdateSignalDetector()
        {
            lock (staticLock)
            {
                SelectionTable curSel;
                if (autoSwitchSlots.TryGetValue(SelectedSlot, out curSel))
                {
                    EditorSite.DetachToolbar(this, curSel.DspOwningRegularity, curSel.DspOwningRegular);
                }
                else
                {
                    EditorSite.SearchDatabase(this);
                }
            }
        }

        /// <summary>
        /// Input validity is set for the dataAvailable entry and for detector slots; output
        /// validity also covers the selected slot. Example: a selected slot 5 with no detector is
        /// output-valid but not input-valid, while an unselected slot 6 with no detector is
        /// neither. PrepareAgain runs only for switches whose validity actually changed.
        /// </summary>
        private void UpdateValidity()
        {
            lock (staticLock)
            {
                int curAdd = SelectedSlot;
                foreach (var curLed in slotSwitches)
                {
                    int curObj = curLed.Key;
                    AssignerFunction curBar = curLed.Value.SwitchFunction;
                    bool validInp = curObj == XmlFileStream.dataAvailable || autoSwitchSlots.ContainsKey(curObj);
                    bool enrInp = validInp || curObj == curAdd;

                    bool inpValidChanged = curBar.SetInputValidity(validInp
                        ? InputValidity.Validated
                        : InputValidity.NotValidated);
                    bool outValidChanged = curBar.SetOutputValidity(enrInp ? OutputValidity.Validated : OutputValidity.NotValidated);

                    if (inpValidChanged || outValidChanged)
                    {
                        curBar.PrepareAgain();
                    }
                }
            }
        }

        /// <summary>
        /// Skips the dataAvailable entry. A detector slot shows its rack/slot legend, a selected
        /// slot without a detector shows the no-detector legend, and every other slot shows N/A; a
        /// known non-empty slot name replaces or extends the first two kinds.
        /// </summary>
        private void UpdateLegends()
        {
            lock (staticLock)
            {
                int curAdd = SelectedSlot;
                foreach (var curLed in slotSwitches)
                {
                    int curObj = curLed.Key;
                    if (curObj == XmlFileStream.dataAvailable)
                    {
                        //The auto-switch control keeps its initial legend.
                        continue;
                    }

                    AssignerFunction curBar = curLed.Value.SwitchFunction;
                    EffectsRackMap.GetRackAndRackElement(curObj, out var curRak, out var curRei);
                    // A slot never named, or named with an empty string, counts as unnamed and
                    // keeps the plain formatted legends.
                    string effectName = slotNames.ContainsKey(curObj) ? slotNames[curObj] : string.Empty;
                    bool haveEffectName = effectName != string.Empty;

                    if (autoSwitchSlots.ContainsKey(curObj))
                    {
                        string[] curLeg = slotLegends.GetLegends(curRak, curRei);
                        // Example: if the short legend is R2:S3, the name "Reverb" (6 characters)
                        // gives the pair "R2:S3", "Reverb", while "Delay" (5 characters, not
                        // longer) gives the single legend "Delay".
                        if (haveEffectName)
                        {
                            // Use the slot legend and the effect name, or only the effect name if it is not longer
                            curLeg = curLeg[0].Length < effectName.Length
                                ? new[] { curLeg[0], effectName }
                                : new[] { effectName };
                        }

                        curBar.ReplaceLegends(curLeg, sharedLegends: true);
                    }
                    else if (curObj == curAdd)
                    {
                        string[] curLeg = noDetectorLegends.GetLegends(curRak, curRei);
                        if (haveEffectName)
                        {
                            // Keeps the short legend and makes the long one the slot name with the
                            // no-detector text on a second line.
                            curLeg = new[] { curLeg[0], effectName + "\n" + noSignalDetector };
                        }

                        curBar.ReplaceLegends(curLeg, sharedLegends: true);
                    }
                    else
                    {
                        curBar.ReplaceLegends(notApplicableLegends, sharedLegends: true);
                    }
                }
            }
        }

        /// <summary>
        /// Quiet period after the last signal change before the timer re-applies the wanted input.
        /// </summary>
        private static readonly TimeSpan flipFlopDelay = TimeSpan.FromMilliseconds(100.0);

        /// <summary>
        /// Loss of signal always asks for input B. A returning signal asks for input A only when
        /// bidirectional is on; otherwise it keeps the current input B value, so a switch to B
        /// stays. The first change is routed at once, and a 100 ms timer starts only if that
        /// changed the route; changes while the timer runs just restart it, and the callback
        /// applies the latest choice. Example: loss at 0 ms routes B; a bidirectional return at 30
        /// ms wants A and moves the timer to 130 ms, when A is routed.
        /// </summary>
        public void SignalIsPresentChanged(bool signalIsPresent)
        {
            lock (switchLock)
            {
                if (!signalIsPresent)
                {
                    selectInputB = true; // signal lost, switch to input B
                }
                else if (bidirectionalFunction.CurrentBoolValue.BoolValue)
                {
                    selectInputB = false; // bidirectional: signal restored, switch back to input A
                }
                else
                {
                    selectInputB = inputBFunction.CurrentBoolValue.BoolValue; // stay on the current input
                }

                // When UpdateRoutes changes nothing, no timer starts, so the next report is again
                // routed immediately.
                if (!flipFlopTimerRunning)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        $"{owner.Regularity} {owner.Regular}: Signal {(signalIsPresent ? "detected" : "lost")} - updating routes on initial change in signal presence");
                    if (UpdateRoutes())
                    {
                        flipFlopTimer.Change(flipFlopDelay, Timeout.InfiniteTimeSpan);
                        flipFlopTimerRunning = true;
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        $"{owner.Regularity} {owner.Regular}: Signal {(signalIsPresent ? "detected" : "lost")} - extending flip-flop timer");
                    flipFlopTimer.Change(flipFlopDelay, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread, applies the latest wanted input under switchLock and reopens
        /// immediate routing. Exceptions are traced and rethrown only when the process is set to
        /// end on unhandled exceptions.
        /// </summary>
        private void FlipFlopTimerCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SignalSwitcherAutoSwitch.FlipFlopTimerCallback");
                lock (switchLock)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        $"{owner.Regularity} {owner.Regular}: Updating routes from flip-flop timer");
                    UpdateRoutes();
                    flipFlopTimerRunning = false;
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    $"{owner.Regularity} {owner.Regular}: FlipFlopTimerCallback failed with {{0}}",
                    e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Writes the input B function only when it differs from selectInputB and returns whether
        /// it did; callers hold switchLock.
        /// </summary>
        private bool UpdateRoutes()
        {
            if (selectInputB != inputBFunction.CurrentBoolValue.BoolValue)
            {
                inputBFunction.SetValue(selectInputB ? BoolValueEventArgs.True : BoolValueEventArgs.False, false,
                    FunctionNewValueOrigin.LocalDesign);
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"{owner.Regularity} {owner.Regular}: Routes changed to input {(selectInputB ? "B" : "A")}");
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Integer function for choosing a rack slot, ranging from dataAvailable up to the highest rack
    /// slot; each change is forwarded to TextFileInvoker.ExitConfig.
    /// </summary>
    internal class XmlFileStream : IntRealGenericFunction
    {
        // unregularised but must match remote surface code
        public static readonly int dataAvailable = AssignerRegularityHelper.Min(AssignerRegularity.EffectsRackSlots) - 1;
        private static readonly string[] legends = { "Slot", "Rack Slot" };

        /// <summary>
        /// The default is dataAvailable, one below the lowest rack slot, so a new instance starts
        /// on a value that is no rack slot, whose switch keeps its None legend.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(dataAvailable);
        private readonly TextFileInvoker owner;

        public XmlFileStream(int regular, AutoSection autoSection, TextFileInvoker owner) :
            base(defaultValue, dataAvailable,
                AssignerRegularityHelper.Max(AssignerRegularity.EffectsRackSlots))
        {
            this.owner = owner;
            SetFunctions(
                new KnobGenericAssignerFunction("SignalSwitcherAutoSwitch.RackSlotRegular",
                    AssignerRegularity.AssignAllActive, regular,
                    0, DisplayAs.Text, legends, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.ExitConfig();
        }
    }

    /// <summary>
    /// Boolean bidirectional setting, off by default. UpdateHardware is empty because
    /// SignalIsPresentChanged reads the current value on each report.
    /// </summary>
    internal class ActivityManager : BoolGenericFunction
    {
        private static readonly string[] legends = { "Bi", "Bidirectional", "Bidirectional Auto-Switching" };

        public ActivityManager(int regular) : base(BoolValueEventArgs.False, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction("SignalSwitcherBidirectional",
                    AssignerRegularity.AssignAllActive, regular,
                    0, legends, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }

    /// <summary>
    /// Routing destination for one switcher input type, carrying that type's index, route name and
    /// destination leg.
    /// </summary>
    internal class TeltanexDictionary : ServerStream, IDspDest
    {
        private readonly int index;
        private readonly string routeName;
        private readonly RoutingAssignerArgs.RoutingPoint routingPoint;

        public TeltanexDictionary(SignalSwitcherInputType inputType)
        {
            index = (int)inputType;
            routeName = inputType.FindStore();
            routingPoint = inputType.BuildAssistant();
        }

        public int Index
        {
            get { return index; }
        }

        public string RouteName
        {
            get { return routeName; }
        }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            get { return routingPoint; }
        }

        public event EventHandler<DspSlotEventArgs> uriSet;

        /// <summary>
        /// Returns false for legs outside lastTimer. Otherwise it records the slot and raises
        /// uriSet only when the slot differs from the stored one, returning true either way.
        /// Example: routing slot 12 to leg 0 twice raises the event once.
        /// </summary>
        public bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            if (leg < 0 || leg >= lastTimer.Length)
            {
                return false;
            }

            if (lastTimer[leg] != inputSlot)
            {
                lastTimer[leg] = inputSlot;
                uriSet?.Invoke(this, new DspSlotEventArgs(leg, inputSlot));
            }

            return true;
        }

        /// <summary>
        /// Goes through MakeInputRoute with SILENCE, so clearing a leg that is already silent
        /// raises no event.
        /// </summary>
        public bool ClearInputRoute(int leg = 0)
        {
            return MakeInputRoute(FixedRoutes.SILENCE, leg);
        }
    }

    internal static class WindowType
    {
        /// <summary>
        /// Enum.GetValues runs once at type initialisation; the Cast is deferred and runs again on
        /// each enumeration.
        /// </summary>
        public static readonly IEnumerable<SignalSwitcherInputType> queryHeader =
            Enum.GetValues(typeof(SignalSwitcherInputType)).Cast<SignalSwitcherInputType>();

        /// <summary>
        /// Any value other than InputA, including undefined ones, is named Input B.
        /// </summary>
        public static string FindStore(this SignalSwitcherInputType inputType)
        {
            switch (inputType)
            {
                case SignalSwitcherInputType.InputA:
                    return "Input A";
                case SignalSwitcherInputType.InputB:
                default:
                    return "Input B";
            }
        }

        /// <summary>
        /// Any value other than InputA, including undefined ones, maps to destination leg 1.
        /// </summary>
        public static RoutingAssignerArgs.RoutingPoint BuildAssistant(this SignalSwitcherInputType inputType)
        {
            switch (inputType)
            {
                case SignalSwitcherInputType.InputA:
                    return RoutingAssignerArgs.RoutingPoint.DestLeg0;
                case SignalSwitcherInputType.InputB:
                default:
                    return RoutingAssignerArgs.RoutingPoint.DestLeg1;
            }
        }
    }

    /// <summary>
    /// Number-of-channels setting from 1 to 64, defaulting to 64; each change calls the owner's
    /// RegisterWindow.
    /// </summary>
    internal class ConfigToken : IntRealGenericFunction
    {
        private static readonly string[] legends = {"Num", "Num Chans", "Number of Channels"};
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(64);
        private readonly DirectoryManager owner;

        public ConfigToken(int regular, DirectoryManager owner) : base(defaultValue, 1, 64)
        {
            this.owner = owner;
            SetFunctions(new KnobGenericAssignerFunction("SignalSwitcherNumLegs",
                    AssignerRegularity.AssignAllActive, regular,
                    0, DisplayAs.Text, legends, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.RegisterWindow();
        }
    }
}
