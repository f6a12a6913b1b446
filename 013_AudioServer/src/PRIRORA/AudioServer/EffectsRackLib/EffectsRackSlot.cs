/*
 * Manages one slot of an effects rack: its effect type, the multi-block of processing that a type
 * manager builds for it, its audio format, a pair of meters per leg, and cached input routes, and
 * it saves and restores all of this through snapshots. DisconnectGroup is the main entry. It frees
 * any existing content under syncLock, checks availability, calls SetSlotContent to obtain
 * multiBlock and allocate meters, re-applies the cached routes, then raises leg-count events and
 * publishes the change. SortMenu and ProcessControl allocate and release DSP for content already
 * set. Three private endpoint classes expose the input, key input and output to routing and relay
 * the slot's leg-count and output-slot events. The nested memento stores a slot part and a data
 * part (type, block count, legs per block, format) plus a nested Snapshot of block mementos;
 * recall compares these with the live slot to decide whether to rebuild the content and whether
 * block data can be applied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using AudioServer;
using ProtoBuf;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.ConsoleRouting;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using MultiAudioProcessingBlockMemento = PRIRORA.AudioServer.ProcessingBlockLib.MultiAudioProcessingBlock.MultiAudioProcessingBlockMemento;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using ConfigHelper = AudioServer.ConfigHelper;
using VectorList = AudioServer.VectorList;
using CommandResolver = AudioServer.CommandResolver;
using Snapshot = PRIRORA.AudioServer.Snapshots.Snapshot;
using MenuItemType = AudioServer.MenuItemType;
using WindowCollection = AudioServer.WindowCollection;
using DialogService = AudioServer.BitmapTable;

namespace PRIRORA.AudioServer.EffectsRackLib
{
    using AudioUtils = PRIRORA.AudioServer.Common.AudioUtils;
    /// <summary>
    /// Acts as its own label and format source: meters, the routing block, the input endpoint and
    /// the output endpoint all read the format from this object. The key input endpoint reads it
    /// only while the key-input leg count equals the main leg count. syncLock guards multiBlock,
    /// the meter lists and the route caches; several public readers take it, so callers may read
    /// from other threads.
    /// </summary>
    class EffectsRackSlot : ISnapshottable, ILabelsFormat, GroupSettings, AudioUtils.IFormatAware
    {
        /// <summary>
        /// The slot mementos are known to the snapshots' serializers (presets, show files).
        /// </summary>
        static EffectsRackSlot()
        {
            // A static constructor runs once, before the first instance is built or any static
            // member is used, so the memento type is registered before any slot can store or load
            // one.
            Snapshot.RegisterKnownMementoType(typeof(EffectsRackSlotMemento));
        }

        /// <summary>
        /// The owning rack-level object. It supplies type managers (SortStream), availability
        /// checks, the meter pool (DisposeBookmark) and PublishGroup notifications. The constructor
        /// asserts that it is non-null.
        /// </summary>
        private readonly TextFileEditor effectsRack;
        /// <summary>
        /// Used to refresh the rack's slot names, to read the rack's solo bus type (DspRackType)
        /// and to report the rack number in traces.
        /// </summary>
        private readonly DeviceStack rack;
        private readonly AssignerRegularity regularity;
        /// <summary>
        /// Slot number. It is the key for every snapshot filter query, the identity stored in
        /// mementos as m_regular, and the value compared with debugRegular for debug tracing.
        /// </summary>
        private readonly int regular;
        /// <summary>
        /// Stored only to be returned by CloseServer and printed in the DisconnectGroup trace.
        /// </summary>
        private readonly int element;
        private readonly ConfigHelper connectionRegistry;
        /// <summary>
        /// The content built by the type manager. It is null whenever slotType is NoType:
        /// SetSlotContent assigns it through DeploySymbol's out parameter and FreeSlotContent sets
        /// it back to null.
        /// </summary>
        private VectorList multiBlock;
        /// <summary>
        /// Set to this when the key-input leg count equals the main leg count, otherwise null.
        /// KeyInputDest hands it out as its labeller, so key input gets format labels only when its
        /// shape matches the main input.
        /// </summary>
        private ILabelsFormat keyInputLabeller;
        private readonly MethodDesigner nameBlock;
        /// <summary>
        /// Per-leg input meters are grouped under this master by AllocateMeters and removed from it
        /// by ReleaseMeters; outputMeterMaster plays the same role for output meters.
        /// </summary>
        private readonly DialogService inputMeterMaster;
        private readonly DialogService outputMeterMaster;
        private readonly PageStack routingBlock;
        private readonly IDspDest inputDest;
        private readonly IDspDest keyInputDest;
        private readonly IDspSource outputSource;
        /// <summary>
        /// NoType means the slot is empty. PrintSymbol, JoinConnection, DetachVector and the
        /// snapshot code all branch on it.
        /// </summary>
        private EffectsRackType slotType;
        /// <summary>
        /// Null when the slot is empty, when no format id was given, or when the id was not found.
        /// Only SetSlotContent sets a non-null value.
        /// </summary>
        private AudioUtils.Format format;
        private Action<AudioUtils.FormatChangeType> formatChanged;
        /// <summary>
        /// The memento last recalled or stored as current. PendingChanges compares the live slot
        /// against it. The memento itself sets it through InjectIncoming and SetCurrentMemento.
        /// </summary>
        private EffectsRackSlotMemento currentMemento;
        /// <summary>
        /// The memento being edited. The memento sets it through InjectForEdit and clears it
        /// through ClearEditMemento; FireEditMemento and FormatAwareMerge read it.
        /// </summary>
        private EffectsRackSlotMemento editMemento;
        private EventHandler userInput;
        private readonly object syncLock = new object();
        /// <summary>
        /// The four store and recall flags start true and are replaced by SetFilter. The store
        /// flags apply whenever StoreInSnapshot or PendingChanges is given no filter, and the
        /// recall flags decide what FireToCrossfade restores.
        /// </summary>
        private bool storeInUse = true;
        private bool recallInUse = true;
        private bool storeAutomation = true;
        private bool recallAutomation = true;
        /// <summary>
        /// Built once in the constructor and passed to the multi-block on each crossfade fire.
        /// </summary>
        private readonly SnapshotFilterArgs filterArgs;
        /// <summary>
        /// Id received in PrepareForFire and forwarded to the multi-block's PrepareForFire on the
        /// next fire.
        /// </summary>
        private int fireId;
        /// <summary>
        /// Holds only nameBlock. The constructor walks it to register each block's snapshot
        /// storages.
        /// </summary>
        private readonly List<ProcessingBlock> processingBlocks = new List<ProcessingBlock>();


        /// <summary>
        /// Raised with the main leg count whenever content is rebuilt with a different leg count or
        /// format. InputDest and OutputSource subscribe to it.
        /// </summary>
        public event EventHandler<LegsConfigChangeEventArgs> keywordsAvailable;
        private void OnNumLegsChanged(LegsConfigChangeEventArgs args)
        {
            keywordsAvailable?.Invoke(this, args);
        }

        /// <summary>
        /// Raised with the key-input leg count. KeyInputDest subscribes to it, so the key-input
        /// route list is rebuilt independently of the main one.
        /// </summary>
        public event EventHandler<LegsConfigChangeEventArgs> activeVersion;
        private void OnKeyInputNumLegsChanged(LegsConfigChangeEventArgs args)
        {
            activeVersion?.Invoke(this, args);
        }

        public event EventHandler<DspSlotEventArgs> childTimer;
        /// <summary>
        /// Raises one event per main leg with that leg's current output slot. A leg whose slot
        /// cannot be read reports 0, because EditContext zeroes its out value first. The handler is
        /// copied to a local so that an unsubscribe on another thread between the null check and
        /// the calls cannot leave it null.
        /// </summary>
        private void OnOutputSlotsChanged()
        {
            var handler = childTimer;
            if (null != handler)
            {
                var legs = DeployProcess();

                for (var leg = 0; leg < legs; ++leg)
                {
                    int outputSlot;
                    EditContext(out outputSlot, leg);
                    var args = new DspSlotEventArgs(leg, outputSlot);
                    handler(this, args);
                }
            }
        }
        /// <summary>
        /// Adds and removes without a lock. Each pass combines the delegate with the value last
        /// read and publishes it only if the field still holds that value. If another thread
        /// changed the field in between, CompareExchange returns the newer value and the loop
        /// retries on it, so no subscription is lost.
        /// </summary>
        public event Action<AudioUtils.FormatChangeType> FormatChangedEvent
        {
            add
            {
                Action<AudioUtils.FormatChangeType> observed, current = formatChanged;
                do
                {
                    observed = current;
                    Action<AudioUtils.FormatChangeType> combined = (Action<AudioUtils.FormatChangeType>)Delegate.Combine(observed, value);
                    current = Interlocked.CompareExchange(
                        ref formatChanged,
                        combined,
                        observed);
                } while (current != observed);
            }
            // Same retry loop as add. Delegate.Remove drops the last matching entry and returns
            // null once the list is empty.
            remove
            {
                Action<AudioUtils.FormatChangeType> observed, current = formatChanged;
                do
                {
                    observed = current;
                    Action<AudioUtils.FormatChangeType> remaining = (Action<AudioUtils.FormatChangeType>)Delegate.Remove(observed, value);
                    current = Interlocked.CompareExchange(
                        ref formatChanged,
                        remaining,
                        observed);
                } while (current != observed);
            }
        }

        /// <summary>
        /// Shared by all slots; information level and above.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("EffectsRackSlot", SourceLevels.Information);

        /// <summary>
        /// Member order matters here. The name block and the meter masters must exist before the
        /// slot registers itself and their storages with the MenuItemType singleton. The endpoints
        /// subscribe to the slot's events in their own constructors, so they must be created before
        /// any content is set. Interop slots register with the auto assistant last, once
        /// construction is complete.
        /// </summary>
        public EffectsRackSlot(
            TextFileEditor effectsRack,
            DeviceStack rack,
            AssignerRegularity regularity,
            int regular,
            int element,
            ConfigHelper connectionRegistry)
        {
            PriroraAssert.Assert(null != effectsRack);
            this.effectsRack = effectsRack;
            this.rack = rack;
            this.regularity = regularity;
            this.regular = regular;
            this.element = element;
            this.connectionRegistry = connectionRegistry;
            // Snapshot filtering for this slot is keyed on the rack slot regularity plus the slot's
            // own number; every Store and Recall query below uses the same pair.
            filterArgs = new SnapshotFilterArgs(AssignerRegularity.PerRackSlot, this.regular);

            // contentStatus is declared near the end of the class, but instance field initializers
            // (the meter lists and route caches) run before this body regardless of where they
            // appear in the file.
            contentStatus = new CommandResolver("FXRackSlotContent", regularity, regular, 0, this);
            contentStatus.DisposeConfig();

            // nameBlock is assigned and added to processingBlocks in one expression. It starts
            // with an empty name, and its change event leads to a rack-wide slot name refresh
            // through OnNameChanged.
            processingBlocks.Add(nameBlock = new MethodDesigner(
                regularity,
                regular,
                emptyName,
                false,
                AutoSection.FxType,
                false));
            nameBlock.previousUrlAndreasonCount += new EventHandler(OnNameChanged);

            inputMeterMaster = new DialogService("Input", regularity, regular, MeterFormatBehaviour.MasterMeter);
            // Setting FormatInfo to the slot lets the master meter read format and leg count
            // through the IFormatAware and ILabelsFormat members below.
            inputMeterMaster.FormatInfo = this;

            outputMeterMaster = new DialogService("Output", regularity, regular, MeterFormatBehaviour.MasterMeter);
            outputMeterMaster.FormatInfo = this;

            dspDeallocatedStatus = new PaneInvoker("DSPDeallocated", regularity, regular, 0, this);
            // The routing block receives the static route point tables: one output point and two
            // input points (main and key input).
            routingBlock = new PageStack(regularity, regular, outputRoutePoints, inputRoutePoints);
            routingBlock.FormatInfo = this;

            // The slot and then every snapshot storage of its fixed processing blocks are
            // registered, so both take part in snapshot store and recall.
            Singleton<MenuItemType>.Instance.Add(this);
            foreach (var processingBlock in processingBlocks)
            {
                RegisterSnapshottables(processingBlock);
            }

            // Each endpoint subscribes to the slot's leg-count events (and OutputSource to its
            // output-slot event) in its own constructor.
            inputDest = new InputDest(this);
            keyInputDest = new KeyInputDest(this);
            outputSource = new OutputSource(this);

            // Only slots whose regularity appears in the interop list are registered with the auto
            // assistant.
            if (AssistantDesigner.InteropRegularities.Contains(regularity))
            {
                // Register for auto assistant
                Singleton<AssistantDesigner>.Instance.IncreaseProcess(regularity, regular, this);
            }
        }

        /// <summary>
        /// Initial name given to nameBlock. Static initializers run before any instance is built,
        /// so the constructor can use this even though it is declared below it.
        /// </summary>
        private static readonly string emptyName = String.Empty;

        /// <summary>
        /// The single output route point combines the OutputChain and Pre flags. That combined
        /// value is also the key the output endpoint uses in routePointNames.
        /// </summary>
        private static readonly NamedRoutePoint[] outputRoutePoints = {
            new NamedRoutePoint("Output",
                RoutingAssignerArgs.RoutingPoint.OutputChain | RoutingAssignerArgs.RoutingPoint.Pre,
                0),
        };

        private static readonly NamedRoutePoint[] inputRoutePoints = {
            new NamedRoutePoint("Input", RoutingAssignerArgs.RoutingPoint.InputChain, 0),
            new NamedRoutePoint("Key Input", RoutingAssignerArgs.RoutingPoint.KeyInputInside, 0),
        };

        /// <summary>
        /// Keys must match the Point constants of the three endpoint classes. Each endpoint looks
        /// up its name here in its static initializer, and a missing key would throw
        /// KeyNotFoundException the first time that endpoint class is used.
        /// </summary>
        private static readonly Dictionary<RoutingAssignerArgs.RoutingPoint, string> routePointNames = new Dictionary
            <RoutingAssignerArgs.RoutingPoint, string>
        {
            {RoutingAssignerArgs.RoutingPoint.InputChain, "Input"},
            {RoutingAssignerArgs.RoutingPoint.KeyInputInside, "Key Input"},
            {RoutingAssignerArgs.RoutingPoint.OutputChain | RoutingAssignerArgs.RoutingPoint.Pre, "Output"}
        };

        /// <summary>
        /// No level argument is given, so this source uses the trace source's default level; its
        /// verbose messages may be filtered out.
        /// </summary>
        private static readonly SeverityTraceSource snapshotTrace = new SeverityTraceSource("EffectsRackSlotIsnapshottable");

        /// <summary>
        /// TraceForDebugSlot writes only for the slot whose regular equals this value, 1.
        /// </summary>
        private static int debugRegular = 1;

        /// <summary>
        /// Returns a new copy on each call, so a caller that edits the result cannot change the
        /// table the endpoints read.
        /// </summary>
        public static Dictionary<RoutingAssignerArgs.RoutingPoint, string> SaveSymbol
        {
            get { return new Dictionary<RoutingAssignerArgs.RoutingPoint, string>(routePointNames); }
        }

        public int IncreaseServer
        {
            get { return regular; }
        }

        public int CloseServer
        {
            get { return element; }
        }

        public ILabelsFormat DeleteComponent
        {
            get { return keyInputLabeller; }
        }

        public string ExtractDialog
        {
            get { return nameBlock.UpdateMenuItem; }
        }

        public EffectsRackType FindActivity
        {
            get { return slotType; }
        }

        /// <summary>
        /// True only when content exists and every block reports that it is loaded. All returns
        /// true for an empty sequence, so a multi-block with no blocks counts as loaded.
        /// DisconnectGroup and the GroupSettings members use a false result to mean DSP still needs
        /// allocating.
        /// </summary>
        public bool LoadMenuItem
        {
            get
            {
                lock (syncLock)
                {
                    return null != multiBlock && multiBlock.EditAssistant.All(block => block.LoadMenuItem());
                }
            }
        }

        /// <summary>
        /// Takes the storage of every generic function of the block and keeps only
        /// SnapshotStorageGenericStorage instances. Each of these is registered as its own
        /// snapshottable, so its values are stored alongside the slot. The outer query is an
        /// identity select over the filtered storages.
        /// </summary>
        private void RegisterSnapshottables(ProcessingBlock processingBlock)
        {
            foreach (var storage in
                from o in (from generic in processingBlock.AllGenericFunctions select generic.GenericStorage)
                         // Filter out all non-snapshottables.
                         .OfType<SnapshotStorageGenericStorage>() select o)
            {
                Singleton<MenuItemType>.Instance.Add(storage);
            }
        }

        /// <summary>
        /// Uses the same lock-free combine-and-retry loop as FormatChangedEvent.
        /// </summary>
        public event EventHandler UserInput
        {
            add
            {
                EventHandler observed, current = userInput;
                do
                {
                    observed = current;
                    EventHandler combined = (EventHandler) Delegate.Combine(observed, value);
                    current = Interlocked.CompareExchange(
                        ref userInput,
                        combined,
                        observed);
                } while (current != observed);
            }
            remove
            {
                EventHandler observed, current = userInput;
                do
                {
                    observed = current;
                    EventHandler remaining = (EventHandler) Delegate.Remove(observed, value);
                    current = Interlocked.CompareExchange(
                        ref userInput,
                        remaining,
                        observed);
                } while (current != observed);
            }
        }

        /// <summary>
        /// Subscribed to the multi-block's user input event, so block changes arrive with the block
        /// as sender. DisconnectGroup also calls it directly with this as sender and null arguments
        /// after every content change.
        /// </summary>
        private void OnUserInput(object sender, EventArgs args)
        {
            var handler = userInput;
            if (handler != null) handler(sender, args);
        }

        /// <summary>
        /// Always returns the single InputDest created in the constructor; the assert guards
        /// against use before construction has finished.
        /// </summary>
        internal IDspDest InsertResource
        {
            get
            {
                PriroraAssert.Assert(null != inputDest);
                return inputDest;
            }
        }

        internal IDspDest AttachControl
        {
            get
            {
                PriroraAssert.Assert(null != keyInputDest);
                return keyInputDest;
            }
        }

        internal IDspSource ViewTextFile
        {
            get
            {
                PriroraAssert.Assert(null != outputSource);
                return outputSource;
            }
        }

        /// <summary>
        /// Registers the output as a routing source and both inputs as routing destinations, each
        /// at index 0, with the routing block's toolbar. The endpoints must already exist, so this
        /// can only run after the constructor.
        /// </summary>
        internal void OpenToolbox()
        {
            routingBlock.BatchBuildToolbar.RegisterRoutingSource(outputSource, 0);
            routingBlock.BatchBuildToolbar.RegisterRoutingDest(inputDest, 0);
            routingBlock.BatchBuildToolbar.RegisterRoutingDest(keyInputDest, 0);
        }

        /// <summary>
        /// For example: EffectsRackSlot 3 (name: "Delay", content: X), where X is the current
        /// effect type; an empty slot shows NoType.
        /// </summary>
        public override string ToString()
        {
            return "EffectsRackSlot " + regular + " (name: \"" + ExtractDialog + "\", content: " + slotType + ")";
        }

        /// <summary>
        /// Returns whether the message was written, so callers can tell whether this slot is the
        /// debug slot.
        /// </summary>
        protected bool TraceForDebugSlot(string message)
        {
            if (regular != debugRegular)
                return false;

            snapshotTrace.TraceEvent(TraceEventType.Verbose, 0, "EffectsRackSlot {0} \"{1}\"", regular, message);

            return true;
        }

        /// <summary>
        /// The memento is built with neither a slot part nor a data part, only for its regular.
        /// SameIdentity compares only that number, so every memento for this slot is removed from
        /// the cue manager.
        /// </summary>
        public void DisableStub()
        {
            Singleton<CueManager>.Instance.RemoveAllMementosWhichMatchThisMementosIdentity(
                new EffectsRackSlotMemento(this, false, false));
        }

        /// <summary>
        /// Does nothing unless dynamic automation is enabled. When a manager exists for this
        /// regularity and slot number, it traces at error level and then calls AddTemplate on that
        /// manager.
        /// </summary>
        private void ClearDynamicAutomation()
        {
            if ( !Options.Options.SupportsDynamicAutomation )
                return;

            // Clear dynamic automation data - this is something
            // of a hack since the EffectsRackSlot isn't an IAutomatable
            var manager = TextFileResolver.ConnectPath(regularity, regular);
            if ( manager != null )
            {
                trace.TraceEvent(TraceEventType.Error, 0, "EffectsRacSlot dynamic automation data " +
                                                    "being cleared - test that it works correctly");
                manager.AddTemplate();
            }
        }

        /// <summary>
        /// Replaces the slot's content; NoType as type empties the slot. A null legsPerBlock means
        /// the type's default count, and a null formatId means no format. It returns false only
        /// when the availability check or SetSlotContent fails, and true when emptying or when
        /// another thread already filled the slot. Freeing and setting happen in separate lock
        /// regions, and the slot is re-checked for emptiness before new content is set.
        /// </summary>
        public bool DisconnectGroup(
            EffectsRackType type,
            int numBlocks,
            int? legsPerBlock,
            FormatId formatId = null,
            bool clearAutomation = true,
            bool blockOption1 = true,
            bool blockOption2 = true,
            bool blockOption3 = true,
            AudioUtils.FormatChangeType changeType = AudioUtils.FormatChangeType.SetFormat,
            bool allocateMeters = true)
        {
            var succeeded = true;

            FormatId previousFormatId;
            int previousLegs, previousKeyInputLegs;
            EffectsRackType previousType;
            var updateAssistant = false;
            var automationCleared = false;
            // Resets the solo bus of the current group blocks to none before they are freed;
            // ResolveAssistant later applies the rack's solo bus to the new blocks.
            ViewComponent();
            lock (syncLock)
            {
                // Type, format and leg counts are captured under the lock so the code after the
                // switch can tell which events to raise.
                previousType = slotType;
                previousFormatId = InsertIcon();
                previousLegs = DeployProcess();
                previousKeyInputLegs = ResolveMenuItem();
                if (EffectsRackType.NoType != previousType)
                {
                    // If the old content had not fully loaded its DSP, the auto assistant is
                    // updated after the switch.
                    if (!LoadMenuItem)
                        updateAssistant = true;
                    FreeSlotContent(clearAutomation);

                    // Records that automation was already cleared while freeing, so SetSlotContent
                    // is told not to clear it a second time.
                    automationCleared = clearAutomation;
                }
            }

            // FreeSlotContent leaves slotType as NoType, so this publishes only when there was
            // content to free.
            if (slotType != previousType)
                effectsRack.PublishGroup();

            if (EffectsRackType.NoType != type)
            {
                // Total channels requested. For example, with no legsPerBlock, a type default of 2
                // and 3 blocks, the count is 6.
                var channelCount = (legsPerBlock ?? TextFileEditor.FreeFunction(type)) * numBlocks;

                // Interop load path: when interop is supported, the regularity is listed,
                // ViewStore is false, the change is a Load and the effect plus DSP is not
                // available, the assistant's RegisterAssembly runs and the rack publishes before
                // the real attempt below.
                if (Options.Options.SupportsInteropMode && AssistantDesigner.InteropRegularities.Contains(regularity) &&
                    false == Singleton<AssistantDesigner>.Instance.ViewStore && AudioUtils.FormatChangeType.Load == changeType &&
                    !IsEffectAvailable(type, channelCount, formatId, true))
                {
                    Singleton<AssistantDesigner>.Instance.RegisterAssembly();
                    effectsRack.PublishGroup();
                }

                lock (syncLock)
                {
                    // Bail if another thread came in and set the slot content
                    if (EffectsRackType.NoType != slotType)
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            "Another thread has set slot content, so ignoring request to set {0} to {1}",
                            this, type);
                    }
                    else
                    {
                        // reassign is false only for a Load while ViewStore is true. In that case
                        // the DSP check is skipped, the type manager and meter pool are called
                        // without reassigning, and the auto assistant is updated afterwards.
                        var reassign = !Singleton<AssistantDesigner>.Instance.ViewStore ||
                                    AudioUtils.FormatChangeType.Load != changeType;
                    
                        succeeded = IsEffectAvailable(type, channelCount, formatId, reassign);
                        if (succeeded)
                        {
                            succeeded = SetSlotContent(type, numBlocks, legsPerBlock, reassign, 
                                formatId, allocateMeters, clearAutomation && !automationCleared, blockOption1, blockOption2, blockOption3);

                            if (!reassign)
                                updateAssistant = true;
                            
                            if (!succeeded)
                                trace.TraceEvent(TraceEventType.Error, 0,
                                    "Failed to set slot {0} content to {1}.", this, type);
                        }
                    }

                    // Ensure the `input/output to DSP route cache lists' are the right size
                    if (inputRoutes.Count != DeployProcess())
                    {
                        // The cache keeps one entry per leg. When the leg count is unchanged the
                        // old routes survive and are re-applied. For example, routes [5, 6] stay
                        // for new 2-leg content, but a change to 4 legs resets all four entries to
                        // silence.
                        var count = DeployProcess();
                        inputRoutes = new List<int>(Enumerable.Repeat(FixedRoutes.SILENCE, count));
                    }

                    if (keyInputRoutes.Count != ResolveMenuItem())
                    {
                        var count = ResolveMenuItem();
                        keyInputRoutes = new List<int>(Enumerable.Repeat(FixedRoutes.SILENCE, count));
                    }

                    // Route the DSP inputs to the input meters for each leg and a record of the routes
                    for (var idx = 0; idx < inputRoutes.Count; ++idx)
                        RouteInput(inputRoutes[idx], idx);

                    // Re-applying each cached route (inputs above, key inputs here) sends it to
                    // the new multi-block and, for main inputs, to the new input meters.
                    for (var idx = 0; idx < keyInputRoutes.Count; ++idx)
                        RouteKeyInput(keyInputRoutes[idx], idx);

                }
            }
            else
            {
                lock (syncLock)
                {
                    // An empty slot has no legs, so both route caches become empty and any earlier
                    // routes are forgotten.
                    inputRoutes = new List<int>();
                    keyInputRoutes = new List<int>();
                }
            }

            if (EffectsRackType.NoType == type)
            {
                // An empty slot marks its name input invalid and calls BuildXmlFile on the name
                // block; filled content marks it valid.
                nameBlock.PrintMemory(InputValidity.InputInvalid);
                nameBlock.BuildXmlFile();
            }
            else
            {
                nameBlock.PrintMemory(InputValidity.InputValid);
            }

            // Applies the rack's solo bus type to the group blocks of the new content.
            ResolveAssistant();

            var legs = DeployProcess();
            var keyInputLegs = ResolveMenuItem();
            // With no new format id, the format changed only if there was a previous one;
            // otherwise Equals decides. For example, null after null is unchanged, and id A after
            // null is changed.
            var formatIdChanged = (formatId == null) ? null != previousFormatId : !formatId.Equals(previousFormatId);
            // A leg-count or format change rebuilds both route lists. If only the key-input leg
            // count changed, only the key-input list is rebuilt.
            if (legs != previousLegs || formatIdChanged)
            {
                OnNumLegsChanged(
                    new LegsConfigChangeEventArgs(legs, LegsConfigChangeStyle.Rebuilt));
                OnKeyInputNumLegsChanged(
                    new LegsConfigChangeEventArgs(keyInputLegs, LegsConfigChangeStyle.Rebuilt));
            }
            else if (keyInputLegs != previousKeyInputLegs)
            {
                OnKeyInputNumLegsChanged(
                    new LegsConfigChangeEventArgs(keyInputLegs, LegsConfigChangeStyle.Rebuilt));
            }

            // Also raises the per-leg output slot events, so routing sees the new content's output
            // slots.
            RouteOutputMeters();

            contentStatus.DisposeConfig();

            effectsRack.PublishGroup();

            // Notify the event manager 
            dspDeallocatedStatus.PublishMethod();
            // The DSP deallocated status publishes first and then has DisableActivity called on
            // it.
            dspDeallocatedStatus.DisableActivity();

            if (updateAssistant)
            {
                UpdateAutoAssistant();
            }

            // Let the rest of the world know
            OnUserInput(this, null);

            // Logged only when the slot had content or is given content, so clearing an already
            // empty slot writes nothing.
            if (EffectsRackType.NoType != previousType || EffectsRackType.NoType != type)

                trace.TraceEvent(
                    (ProcessUtil.IsInDevelopmentMode ? TraceEventType.Verbose : TraceEventType.Information), 0,
                    "Request set EffectsRackSlot {0} (Rack {1}, elem {2}) to: {3}, {4} blocks, Format {5}. {6}.",
                    regular, rack.RackNumber, element, type, numBlocks,
                    (formatId == null) ? "NONE" : formatId.Name,
                    succeeded ? "Succeeded" : "Failed");

            return succeeded;
        }

        /// <summary>
        /// Allocates DSP for the content already set. It needs content, DSP availability for the
        /// current leg count, a successful SortMenu on each block and both meter lists built.
        /// &amp;= evaluates both operands, so every block and both meter lists are attempted even
        /// after one fails. Any failure releases everything through ProcessControl, and success
        /// refreshes the blocks. Both paths run outside the lock.
        /// </summary>
        public bool SortMenu()
        {
            var allocated = false;

            lock (syncLock)
            {
                if (!PrintSymbol())
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Can't Allocate DSP to rack slot {0} as it isn't InUse.", regular);
                }
                else
                {
                    allocated = effectsRack.AvailableEffectsValueEventArgs.EffectDspIsAvailable(slotType,
                        DeployProcess());
                    if (allocated)
                    {
                        // Get the DSP channels for each leg
                        foreach (var block in multiBlock.EditAssistant)
                            allocated &= block.SortMenu();

                        if (allocated)
                        {
                            allocated &= effectsRack.DisposeBookmark().BatchBuildEmulator(inputMeters);
                            allocated &= effectsRack.DisposeBookmark().BatchBuildEmulator(outputMeters);
                        }

                        if (!allocated)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Failed to allocate DSP to slot {0}.", this);
                        }
                    }
                }
            }

            if (!allocated)
                ProcessControl();
            else
                RefreshBlocks();

            return allocated;
        }

        /// <summary>
        /// Releases DSP from each block and returns both meter lists to the meter pool's
        /// DeployCommand. It runs even on an empty slot, then refreshes the blocks and status
        /// outside the lock.
        /// </summary>
        public void ProcessControl()
        {
            lock (syncLock)
            {
                // Release the DSP channels
                if (null != multiBlock)
                    foreach (var block in multiBlock.EditAssistant)
                        block.ProcessControl();

                var meterPool = effectsRack.DisposeBookmark();
                meterPool.DeployCommand(inputMeters);
                meterPool.DeployCommand(outputMeters);
            }

            RefreshBlocks();
        }

        /// <summary>
        /// Pairs are collected under the lock and applied after it, so meter calls run without
        /// holding syncLock. A leg whose output slot cannot be read is skipped, and a leg beyond
        /// the meter count is traced. The meter for leg i is routed to that leg's output slot, and
        /// afterwards each leg's output slot is announced.
        /// </summary>
        private void RouteOutputMeters()
        {
            var routes = new Dictionary<DialogService, int>();
            lock (syncLock)
            {
                if (outputMeters.Count > 0)
                {
                    for (var i = 0; i < DeployProcess(); ++i)
                    {
                        int outputMeterIndex;
                        if (!multiBlock.EditContext(i, out outputMeterIndex)) continue;
                        if (i < outputMeters.Count)
                        {
                            routes.Add(outputMeters[i], outputMeterIndex);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Can't route output meter for leg {0} as slot only has {1} meters",
                                i, outputMeters.Count);
                        }
                    }
                }
            }

            foreach (var route in routes)
                route.Key.ToggleConnection(route.Value, 0);

            OnOutputSlotsChanged();
        }

        /// <summary>
        /// Returns false with NotSet regularities, index 0 and an empty list for an empty slot;
        /// otherwise both pairs come from the multi-block.
        /// </summary>
        public bool JoinConnection(out AssignerRegularity firstRegularity, out int firstIndex,
            out AssignerRegularity secondRegularity, out List<int> secondIndices)
        {
            bool found;
            lock (syncLock)
            {
                if (EffectsRackType.NoType == slotType)
                {
                    found = false;
                    firstRegularity = AssignerRegularity.NotSet;
                    firstIndex = 0;
                    secondRegularity = AssignerRegularity.NotSet;
                    secondIndices = new List<int>();
                }
                else
                {
                    found = true;
                    multiBlock.OpenTemplate(out firstRegularity, out firstIndex);
                    multiBlock.ResolveDomain(out secondRegularity, out secondIndices);
                }
            }
            return found;
        }

        /// <summary>
        /// Reads multiBlock once into a local so a concurrent free cannot null it part way through.
        /// If the group block's format source is a FileStack, that stack has UnregisterView called
        /// with DspAllocation. The order list is built under the lock (blocks, group block, input
        /// meters, output meters, then the two masters), and each entry is passed to
        /// DeploymentEditor.OrderResource outside it. Status, meter routing, publishing and the
        /// assistant update run even when the slot is empty.
        /// </summary>
        private void RefreshBlocks()
        {
            var block = multiBlock;
            if (null != block)
            {
                var groupBlock = block.ToggleGroup;
                if (null != groupBlock)
                {
                    if (groupBlock.FormatInfo is FileStack)
                        ((FileStack)groupBlock.FormatInfo).UnregisterView(AudioUtils.FormatChangeType.DspAllocation);
                }

                BitmapSettings[] ordering;
                lock (syncLock)
                {
                    ordering =
                        block.EditAssistant
                            .Concat(new[] {block.ToggleGroup})
                            .Concat(inputMeters)
                            .Concat(outputMeters)
                            .Concat(new[] {inputMeterMaster, outputMeterMaster})
                            .ToArray();
                }

                foreach (var processingBlock in ordering)
                {
                    DeploymentEditor.OrderResource(processingBlock);
                }
            }

            contentStatus.DisposeConfig();

            RouteOutputMeters();

            dspDeallocatedStatus.DisableActivity();

            effectsRack.PublishGroup();

            UpdateAutoAssistant();
        }

        /// <summary>
        /// Kept as a separate helper because RefreshBlocks and DisconnectGroup both trigger the
        /// assistant.
        /// </summary>
        private static void UpdateAutoAssistant()
        {
            Singleton<AssistantDesigner>.Instance.AddWindow();
        }

        /// <summary>
        /// An empty slot reports its type with zero blocks and zero legs.
        /// </summary>
        public void DetachVector(out EffectsRackType type, out int numBlocks, out int numLegs)
        {
            lock (syncLock)
            {
                type = slotType;
                numBlocks = 0;
                numLegs = 0;

                if (EffectsRackType.NoType != slotType)
                {
                    numBlocks = multiBlock.DisposeQueue();
                    numLegs = multiBlock.RebuildTemplate();
                }
            }
        }

        /// <summary>
        /// Null when no format is set, which FormatIdsEqual and the memento comparison treat as "no
        /// format".
        /// </summary>
        public FormatId InsertIcon()
        {
            return format == null ? null : format.GetFormatId();
        }

        private AudioUtils.Format CurrentFormat()
        {
            return format;
        }


        /// <summary>
        /// Requires an empty slot and a real type, which DisconnectGroup guarantees by re-checking
        /// slotType under the lock. It fails without change when no type manager exists or
        /// numBlocks is below 1. An unknown format id only logs and continues with a null format.
        /// Once DeploySymbol succeeds, the slot keeps its new content even if meter allocation then
        /// fails, and the method returns false.
        /// </summary>
        private bool SetSlotContent(EffectsRackType type, int numBlocks, int? legsPerBlock, bool reassign,
            FormatId formatId = null, bool allocateMeters = true, bool clearAutomation = true, bool blockOption1 = true, bool blockOption2 = true, bool blockOption3 = true)
        {
            PriroraAssert.Assert(EffectsRackType.NoType == slotType);
            PriroraAssert.Assert(EffectsRackType.NoType != type);

            var succeeded = false;
            var typeManager = effectsRack.SortStream(type, true);
            if (null == typeManager)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to find TypeManager for type {0} to set slot.", type);
            }
            else if (numBlocks < 1)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Requested to set slot to have {0} blocks of type {1}.", numBlocks,
                    type);
            }
            else
            {
                AudioUtils.Format newFormat = null;
                if (null != formatId)
                {
                    newFormat = AudioUtils.Format.FindById(formatId);
                    if (null == newFormat)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Failed for find format {0} when setting slot {1}.", formatId,
                            this.IncreaseServer);
                    }
                }

                // DeploySymbol writes the new multi-block straight into the field through the out
                // parameter.
                succeeded = typeManager.DeploySymbol(numBlocks, legsPerBlock, out multiBlock, reassign, newFormat,
                    blockOption1, blockOption2, blockOption3);

                if (succeeded)
                {
                    if (clearAutomation)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0,
                            "SetSlotContent clearing automation data");

                        // Clear existing dynamic automation
                        DisableStub();
                        ClearDynamicAutomation();
                    }
                    
                    ((ISnapshottable) multiBlock).UserInput += OnUserInput;
                    slotType = type;

                    // Runs before format is assigned, so the name refresh it triggers sees the
                    // format from before this call, null after a free.
                    NotifyContentChanged();

                    format = newFormat;

                    // RebuildTemplate gives the main leg count and DisconnectDirectory the
                    // key-input leg count. For example, 4 and 4 makes the slot the key-input
                    // labeller, while 4 and 2 leaves it null.
                    if (multiBlock.RebuildTemplate() == multiBlock.DisconnectDirectory())
                        keyInputLabeller = this;
                    else
                        keyInputLabeller = null;

                    // Only a group block of type MethodService is registered with the connection
                    // registry; FreeSlotContent removes it again through QuoteActivity.
                    var groupBlock = multiBlock.ToggleGroup as MethodService;
                    if (null != groupBlock)
                        connectionRegistry.SortVector(groupBlock.ConnectSelection);

                    // Skipping meters leaves the meter lists empty; routing then skips meter
                    // routing because it checks the list counts.
                    if (allocateMeters)
                        succeeded = AllocateMeters(reassign);

                    if (null != formatChanged)
                        formatChanged(AudioUtils.FormatChangeType.SetFormat);
                }
            }

            return succeeded;
        }
        

        /// <summary>
        /// The in-use check always applies, and its third argument says whether a format was
        /// requested. The DSP check is added only when checkDsp is true.
        /// </summary>
        private bool IsEffectAvailable(EffectsRackType type, int channelCount, FormatId formatId,
            bool checkDsp)
        {
            var availableEffectsRackBlocks = effectsRack.AvailableEffectsValueEventArgs;
            var available = availableEffectsRackBlocks.EffectInUseIsAvailable(type,
                channelCount, null != formatId);
            if (checkDsp)
            {
                available &= availableEffectsRackBlocks.EffectDspIsAvailable(type, channelCount);
            }
            return available;
        }

                                
        /// <summary>
        /// The return value reflects only routing into the multi-block, so it is false for an empty
        /// slot. A failed meter route is traced but does not change the result. The cache is
        /// updated even without content, but on an empty slot the cache is empty, so the leg is
        /// traced as out of range.
        /// </summary>
        private bool RouteInput(int inputSlot, int leg)
        {
            var routed = false;
            lock (syncLock)
            {
                if (null != multiBlock)
                {
                    // Route the module's DSP inputs to the leg input meter
                    routed = multiBlock.ToggleConnection(leg, inputSlot);

                    // Make the InputMeterRouting
                    if (inputMeters.Count > 0)
                    {
                        if (leg >= inputMeters.Count)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Can't route input meter for leg {0} as slot only has {1} meters",
                                leg, inputMeters.Count);
                        }
                        else if (!inputMeters[leg].ToggleConnection(inputSlot, 0))
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "Failed to route to input meter for leg {0}", leg);
                        }
                    }
                }

                // Cache the input 'routing' in anticipation of a subsequent change to num legs
                if (leg >= inputRoutes.Count)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Can't cache input route for leg {0} as slot only has {1} meters",
                        leg, inputRoutes.Count);
                }
                else
                {
                    inputRoutes[leg] = inputSlot;
                }
            }

            return routed;
        }
        
        /// <summary>
        /// Like RouteInput but without meters: key input has no meters of its own.
        /// </summary>
        private bool RouteKeyInput(int inputSlot, int leg)
        {
            var routed = false;
            lock (syncLock)
            {
                if (null != multiBlock)
                {
                    // Route the module's DSP key inputs
                    routed = multiBlock.DisableToolbox(leg, inputSlot);
                }

                if (leg >= keyInputRoutes.Count)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Can't cache secondary input route for leg {0} as slot only has {1} meters",
                        leg, keyInputRoutes.Count);
                }
                else
                {
                    keyInputRoutes[leg] = inputSlot;
                }
            }

            return routed;
        }

        /// <summary>
        /// Reads slotType without taking syncLock.
        /// </summary>
        public bool PrintSymbol()
        {
            return EffectsRackType.NoType != slotType;
        }

        /// <summary>
        /// Main leg count, 0 when empty. Both this and ResolveMenuItem are called from inside
        /// syncLock regions; the lock is reentrant for the same thread, so the nested lock does not
        /// block.
        /// </summary>
        public int DeployProcess()
        {
            lock (syncLock)
            {
                return null == multiBlock ? 0 : multiBlock.RebuildTemplate();
            }
        }

        public int ResolveMenuItem()
        {
            lock (syncLock)
            {
                return null == multiBlock ? 0 : multiBlock.DisconnectDirectory();
            }
        }

        /// <summary>
        /// inputSlot stays 0 when the slot is empty or the multi-block has no route for that leg.
        /// </summary>
        public bool ReplaceContext(out int inputSlot, int leg)
        {
            var found = false;
            inputSlot = 0;
            lock (syncLock)
            {
                if (null != multiBlock)
                    found = multiBlock.ExitComponent(leg, out inputSlot);
            }
            return found;
        }

        public bool ProcessEditor(out int inputSlot, int leg)
        {
            var found = false;
            inputSlot = 0;
            lock (syncLock)
            {
                if (null != multiBlock)
                    found = multiBlock.ProcessComponent(leg, out inputSlot);
            }
            return found;
        }

        /// <summary>
        /// Leg defaults to 0; outputSlot is 0 whenever false is returned.
        /// </summary>
        public bool EditContext(out int outputSlot, int leg = 0)
        {
            var found = false;
            outputSlot = 0;
            lock (syncLock)
            {
                if (null != multiBlock)
                    found = multiBlock.EditContext(leg, out outputSlot);
            }
            return found;
        }

        /// <summary>
        /// Requests two meters per leg from the pool and splits them alternately: even positions
        /// become input meters and odd positions output meters. For example, 2 legs give [in0,
        /// out0, in1, out1]. The pool request runs outside the lock and the lists are filled inside
        /// it. Meters are appended, so this expects empty lists, as left by ReleaseMeters or a new
        /// slot.
        /// </summary>
        private bool AllocateMeters(bool reassign)
        {
            var legs = DeployProcess();
            var meterCount = legs * 2;
            var allocated = true;
            List<DialogService> meters;
            if (!effectsRack.DisposeBookmark().QuoteActivity(meterCount, out meters, reassign))
            {
                allocated = false;
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to get {0} meters for slot {1}", meterCount, regular);
            }
            else
            {
                PriroraAssert.Assert(meters.Count == meterCount);
                lock (syncLock)
                {
                    for (var leg = 0; leg < legs; ++leg)
                    {
                        var inputMeter = meters[leg * 2];
                        inputMeters.Add(inputMeter);
                        inputMeter.SetGroupingMaster(inputMeterMaster, false, false);

                        var outputMeter = meters[leg * 2 + 1];
                        outputMeters.Add(outputMeter);
                        outputMeter.SetGroupingMaster(outputMeterMaster, false, false);
                    }
                }
            }
            return allocated;
        }

        /// <summary>
        /// Input and output lists are built in pairs, so they always hold the same count. Every
        /// meter but the last is removed from its master with true as the second argument and the
        /// last with false. The meters are then returned to the pool and both lists are cleared.
        /// </summary>
        private void ReleaseMeters()
        {
            lock (syncLock)
            {
                var count = inputMeters.Count;
                PriroraAssert.Assert(outputMeters.Count == count);
                for (var i = 0; i < count; ++i)
                {
                    var isLast = i == count - 1;
                    inputMeters[i].RemoveGroupingMaster(inputMeterMaster, !isLast);
                    outputMeters[i].RemoveGroupingMaster(outputMeterMaster, !isLast);
                }

                var meterPool = effectsRack.DisposeBookmark();
                meterPool.DisposeStream(inputMeters);
                meterPool.DisposeStream(outputMeters);
                inputMeters.Clear();
                outputMeters.Clear();
            }
        }

        /// <summary>
        /// Block list is read under the lock and the solo bus is applied outside it; only blocks
        /// that are GroupInfo receive it.
        /// </summary>
        private void ResolveAssistant(SoloBusToFeed soloBus)
        {
            IEnumerable<BitmapSettings> blocks;
            lock (syncLock)
            {
                blocks = null == multiBlock ? Enumerable.Empty<BitmapSettings>() : multiBlock.RegisterActivity;
            }

            foreach (var groupInfo in blocks.OfType<GroupInfo>())
                groupInfo.FormatPath(soloBus);
        }

        public void ResolveAssistant()
        {
            ResolveAssistant(rack.DspRackType);
        }

        public void ViewComponent()
        {
            ResolveAssistant(SoloBusToFeed.SoloBusNone);
        }

        private void OnNameChanged(object sender, EventArgs args)
        {
            UpdateRack();
        }

        private void NotifyContentChanged()
        {
            UpdateRack();
        }

        private void UpdateRack()
        {
            rack.refreshRackSlotNames(new[] { this });
        }

        /// <summary>
        /// Reports slot numbers per leg. Missing output slots and legs without meters are reported
        /// as -1, and an empty slot gives empty arrays. EditContext locks again inside this lock,
        /// which the reentrant lock allows.
        /// </summary>
        public void UncheckMemory(out int?[] blockSlots, out int[] outputSlots, out int[] inputMeterSlots,
            out int[] outputMeterSlots, out int inputMeterCount, out int outputMeterCount)
        {
            lock (syncLock)
            {
                if (null != multiBlock)
                    multiBlock.UncheckMemory(out blockSlots);
                else
                    blockSlots = new int?[0];

                inputMeterCount = inputMeters.Count;
                outputMeterCount = outputMeters.Count;

                var legs = DeployProcess();
                outputSlots = new int[legs];
                inputMeterSlots = new int[legs];
                outputMeterSlots = new int[legs];
                for (var leg = 0; leg < legs; ++leg)
                {
                    if (!EditContext(out outputSlots[leg], leg))
                        outputSlots[leg] = -1;

                    if (leg < inputMeters.Count)
                        inputMeters[leg].ExitComponent(out inputMeterSlots[leg], 0);
                    else
                        inputMeterSlots[leg] = -1;

                    if (leg < outputMeters.Count)
                        outputMeters[leg].ExitComponent(out outputMeterSlots[leg], 0);
                    else
                        outputMeterSlots[leg] = -1;
                }
            }
        }

        #region Zabstraction-layer 4 - deserialising away!

        /// <summary>
        /// Tears content down in a fixed order: unsubscribe and clear block mementos, unregister
        /// the group block, hand the blocks back to the type manager, release meters, then mark the
        /// slot empty and announce it. multiBlock is nulled only after the format event, so those
        /// listeners still see the old blocks. Automation clearing comes last and only needs the
        /// slot number.
        /// </summary>
        private void FreeSlotContent(bool clearAutomation)
        {
            PriroraAssert.Assert(EffectsRackType.NoType != this.slotType);
            PriroraAssert.Assert(null != multiBlock);
            lock (this.syncLock)
            {
                var effectsRackType = slotType;

                ((ISnapshottable) multiBlock).UserInput -= OnUserInput;

                ((ISnapshottable) multiBlock).ClearCurrentMemento();
                ((ISnapshottable) multiBlock).ClearEditMemento();

                var groupBlock = multiBlock.ToggleGroup as MethodService;
                if (null != groupBlock)
                {
                    this.connectionRegistry.QuoteActivity(groupBlock.ConnectSelection);
                }

                var typeManager = effectsRack.SortStream(effectsRackType, true);
                if (typeManager == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Failed to find TypeManager for type {0} to free slot.", effectsRackType);
                }
                else
                {
                    typeManager.DetachAction(multiBlock);
                }

                ReleaseMeters();

                slotType = EffectsRackType.NoType;

                NotifyContentChanged();
                format = null;
                if (null != formatChanged)
                    formatChanged(AudioUtils.FormatChangeType.SetFormat);

                multiBlock = null;
                keyInputLabeller = null;

                if (clearAutomation)
                {
                    DisableStub();

                    ClearDynamicAutomation();
                }
            }
        }

        /// <summary>
        /// A null memento empties the slot. A memento whose slot part differs from the live slot
        /// rebuilds the content from the stored type, block count, legs per block and format. Both
        /// calls pass clearAutomation false and the Load change type; only the rebuild passes true
        /// for the third block option. A memento without a slot part, or one that already matches,
        /// changes nothing.
        /// </summary>
        private void RecallSlotContent(EffectsRackSlotMemento memento)
        {
            if (null == memento)
            {
                DisconnectGroup(EffectsRackType.NoType, 0, 0, null, false, false, false, false,
                    AudioUtils.FormatChangeType.Load);
            }
            else if (null != memento.ViewControl && !memento.ReplaceResource(this))
            {
                DisconnectGroup(memento.ViewControl.OrderResource, memento.ViewControl.AddCommand,
                    memento.ViewControl.CheckComponent,
                    memento.ViewControl.CleanAspect, false, false, false, true,
                    AudioUtils.FormatChangeType.Load);
            }
        }

        /// <summary>
        /// Compares the data part with the live shape, so callers check that CloseReference is
        /// non-null first.
        /// </summary>
        private bool DataMatches(EffectsRackSlotMemento memento)
        {
            return memento.ExtractSolution(this);
        }

        #endregion

        #region ISnapshotable

        /// <summary>
        /// True when content exists but its DSP is not fully loaded.
        /// </summary>
        bool GroupSettings.CleanCommand()
        {
            return this.PrintSymbol() && !this.LoadMenuItem;
        }

        /// <summary>
        /// Already loaded counts as success; an empty slot fails; otherwise DSP is allocated
        /// through SortMenu. message is always null.
        /// </summary>
        bool GroupSettings.CheckOptions(out string message)
        {
            var allocated = true;
            message = null;
            if (!this.LoadMenuItem)
            {
                if (this.PrintSymbol())
                {
                    allocated = SortMenu();
                }
                else
                {
                    allocated = false;
                }
            }
            return allocated;
        }

        void GroupSettings.ReduceIcon()
        {
            ProcessControl();
        }

        bool GroupSettings.ProcessBookmark()
        {
            return this.PrintSymbol();
        }

        /// <summary>
        /// Empty string when no format is set.
        /// </summary>
        public string FormatLabel
        {
            get
            {
                var currentFormat = this.CurrentFormat();
                if (null != currentFormat)
                {
                    return currentFormat.DisplayName;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Without a format, blank labels are produced, one per main leg; with a format, the
        /// selector chooses short or full labels.
        /// </summary>
        private string[] GetComponentLabels(Func<AudioUtils.FormatComponent, string> labelSelector)
        {
            string[] labels;
            var currentFormat = this.CurrentFormat();
            if (null == currentFormat)
                labels = AudioUtils.FormatComponentLabeller.GetBlankComponentLabels(this.DeployProcess());
            else
                labels = AudioUtils.FormatComponentLabeller.GetComponentLabels(currentFormat, labelSelector);
            return labels;
        }

        public string[] ComponentLabels
        {
            get { return GetComponentLabels(x => x.Label); }
        }

        public string[] ComponentFullLabels
        {
            get { return GetComponentLabels(x => x.FullLabel); }
        }

        AudioUtils.Format AudioUtils.IFormatAware.GetFormat()
        {
            return this.CurrentFormat();
        }
        int AudioUtils.IFormatAware.NumLegs
        {
            get { return this.DeployProcess(); }
        }

        /// <summary>
        /// The field is cleared outside the lock; the multi-block's mementos are cleared inside it
        /// when content exists.
        /// </summary>
        void ISnapshottable.ClearCurrentMemento()
        {
            this.currentMemento = null;
            lock (this.syncLock)
            {
                if (null == this.multiBlock)
                    return;
                ((ISnapshottable) this.multiBlock).ClearCurrentMemento();
            }
        }

        void ISnapshottable.ClearEditMemento()
        {
            this.editMemento = null;
            lock (this.syncLock)
            {
                if (null == this.multiBlock)
                    return;
                ((ISnapshottable) this.multiBlock).ClearEditMemento();
            }
        }

        /// <summary>
        /// Applies the edit memento. A null edit memento empties the slot through
        /// RecallSlotContent, and a differing slot part rebuilds the content. When the memento has
        /// block data, it is attached to the current blocks and fired between two clears of the
        /// edit mementos, so no block keeps a stale edit memento afterwards.
        /// </summary>
        void ISnapshottable.FireEditMemento()
        {
            this.RecallSlotContent(this.editMemento);

            if (this.editMemento != null &&
                null != this.editMemento.EditProject &&
                null != this.editMemento.CloseReference)
            {
                ConnectMultiSnap(this.editMemento.EditProject, true);
                this.editMemento.EditProject.AllClearEditMemento();
                this.editMemento.EditProject.AllInjectForEdit();
                this.editMemento.EditProject.AllFireEditMemento();
                this.editMemento.EditProject.AllClearEditMemento();
            }
        }

        /// <summary>
        /// An existing memento is refreshed: its slot part when storeSlot is set, its data part
        /// when storeData is set. A slot with content and no memento gets a new one added to the
        /// snapshot. The result is true when a new memento was made or the data part was reset. An
        /// empty slot with no memento stays without one and returns false.
        /// </summary>
        private bool UpdateMemento(ref EffectsRackSlotMemento memento, bool storeSlot, bool storeData,
            ISnapshot snapshot)
        {
            var dataChanged = false;
            if ((EffectsRackType.NoType != this.slotType) && (null == memento))
            {
                snapshot.Add(memento = new EffectsRackSlotMemento(this, storeSlot, storeData));
                dataChanged = true;
            }
            else if (null != memento)
            {
                if (storeSlot)
                    memento.CloneStub(this);
                if (storeData)
                    dataChanged = memento.ReplaceVector(this);
            }
            return dataChanged;
        }

        /// <summary>
        /// Without a filter the flags applied by SetFilter are used; with one, the filter decides
        /// for this slot the type (FxType) and the block data (FxParams) separately.
        /// </summary>
        private void GetStoreFlags(ISnapshotFilter filter, out bool storeSlot, out bool storeData)
        {
            storeSlot = this.storeInUse;
            storeData = this.storeAutomation;
            if (filter != null)
            {
                storeSlot = filter.Store(this.regular, AssignerRegularity.PerRackSlot,
                    AutoSection.FxType);
                storeData = filter.Store(this.regular, AssignerRegularity.PerRackSlot,
                    AutoSection.FxParams);
            }
        }

        /// <summary>
        /// Terminate stores only changes against the recalled state; Update stores and becomes the
        /// current memento even when null; Create and Edit use the filter, or without one the
        /// applied store flags, as the other modes do; Check updates the current memento in place.
        /// </summary>
        void ISnapshottable.StoreInSnapshot(ISnapshot snapshot, StoreMode mode, ISnapshotFilter filter)
        {
            // Stores a new memento only when the slot differs from the current memento, and leaves
            // currentMemento untouched. Block data goes into that memento's nested snapshot with
            // the same mode and no filter.
            if (mode == StoreMode.StoreChangesFromCurrent)
            {
                bool storeSlot;
                bool storeData;
                GetStoreFlags(filter, out storeSlot, out storeData);
                lock (this.syncLock)
                {
                    var pendingChanges = false;
                    (this as ISnapshottable).PendingChanges(ref pendingChanges, filter, PendingChangesMode.FromCurrentSnapshot);

                    // Only store if we have some changes from the terminated snapshot
                    if (pendingChanges)
                    {
                        EffectsRackSlotMemento memento;
                        snapshot.Add(memento = new EffectsRackSlotMemento(this, storeSlot, storeData));
                        if (storeData && null != this.multiBlock)
                            ((ISnapshottable) this.multiBlock).StoreInSnapshot(memento.EditProject, mode, null);
                    }
                }
            }
            else if (mode == StoreMode.StoreNewCurrent)
            {
                lock (this.syncLock)
                {
                    bool storeSlot;
                    bool storeData;
                    GetStoreFlags(filter, out storeSlot, out storeData);
                    EffectsRackSlotMemento memento = null;
                    var pendingChanges = false;
                    (this as ISnapshottable).PendingChanges(ref pendingChanges, filter, PendingChangesMode.FromDefault);
                    if (pendingChanges)
                    {
                        snapshot.Add(memento = new EffectsRackSlotMemento(this, storeSlot, storeData));
                        if (storeData && null != this.multiBlock)
                            ((ISnapshottable) this.multiBlock).StoreInSnapshot(memento.EditProject, mode, null);
                    }
                    this.currentMemento = memento;
                }
            }
            else if ((mode == StoreMode.StoreNew) || (mode == StoreMode.StoreNewAll))
            {
                lock (this.syncLock)
                {
                    bool storeSlot;
                    bool storeData;
                    GetStoreFlags(filter, out storeSlot, out storeData);
                    if (storeSlot || storeData)
                    {
                        var memento = new EffectsRackSlotMemento(this, storeSlot, storeData);

                        if (storeData && null != this.multiBlock)
                            ((ISnapshottable) this.multiBlock).StoreInSnapshot(memento.EditProject, mode, null);

                        if (memento.ExtractControl() || mode == StoreMode.StoreNewAll)
                            snapshot.Add(memento);
                    }
                }
            }
            else if (StoreMode.StoreUpdateCurrent == mode)
            {
                lock (this.syncLock)
                {
                    if (storeInUse || storeAutomation)
                    {
                        var pendingChanges = false;
                        (this as ISnapshottable).PendingChanges(ref pendingChanges, null, PendingChangesMode.FromCurrentSnapshot);
                        if (pendingChanges)
                        {
                            if (UpdateMemento(ref this.currentMemento, storeInUse, storeAutomation, snapshot))
                                mode = StoreMode.StoreNewCurrent;

                            if (storeAutomation && currentMemento != null && null != this.multiBlock)
                            {
                                ((ISnapshottable)this.multiBlock).StoreInSnapshot(
                                    currentMemento.EditProject,
                                    mode, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The two Modify modes refresh the edit memento using the filter's flags, so a non-null
        /// filter is required. Block changes from the incoming memento are then merged into the
        /// edit memento's nested snapshot. StoreModifyCurAbs does the same against the current
        /// memento using the applied flags. Other modes are traced as errors.
        /// </summary>
        private void FormatAwareMerge(EffectsRackSlotMemento memento, ISnapshot snapshot,
            ISnapshotFilter filter, StoreMode mode)
        {
            snapshotTrace.TraceEvent(TraceEventType.Information, 0, "FormatAwareMerge for {0}", this);

            if ((StoreMode.StoreModifyAbs == mode) || (StoreMode.StoreModifyRel == mode))
            {
                this.UpdateMemento(ref this.editMemento, filter.Store(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxType), 
                    filter.Store(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxParams), snapshot);
                if (filter.Store(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxParams) && 
                    null != this.editMemento &&
                    null != this.editMemento.EditProject && null != memento.EditProject)
                {
                    this.editMemento.EditProject.AllInjectForEdit();
                    memento.EditProject.AllMergeChanges(this.editMemento.EditProject, null, mode);
                    this.editMemento.EditProject.AllClearEditMemento();
                }
            }
            else if (StoreMode.StoreModifyCurAbs == mode)
            {
                this.UpdateMemento(ref this.currentMemento, storeInUse, storeAutomation, snapshot);
                if (storeAutomation && null != memento.EditProject && null != this.currentMemento &&
                    null != this.currentMemento.EditProject)
                    memento.EditProject.AllMergeChanges(this.currentMemento.EditProject, null, mode);
            }
            else
            {
                snapshotTrace.TraceEvent(TraceEventType.Error, 0,
                    "Bad store mode in format aware merge {0}.", mode);
            }
        }

        /// <summary>
        /// Clears the current memento here and in the blocks, and stores the id for the next
        /// FireToCrossfade.
        /// </summary>
        void ISnapshottable.PrepareForFire(int id)
        {
            this.currentMemento = null;
            this.fireId = id;
            lock (this.syncLock)
            {
                if (null == this.multiBlock)
                    return;
                ((ISnapshottable)this.multiBlock).ClearCurrentMemento();
            }
        }

        /// <summary>
        /// Called when a memento becomes current. Its block data is attached and made current only
        /// when the data part matches the live type, block count, legs per block and format;
        /// otherwise the data is left unapplied.
        /// </summary>
        private void ApplyCurrentMemento()
        {
            if (this.currentMemento != null &&
                null != this.currentMemento.EditProject &&
                null != this.currentMemento.CloseReference)
            {
                if (DataMatches(this.currentMemento))
                {
                    this.TraceForDebugSlot(" - there is a multisnap.");
                    ConnectMultiSnap(this.currentMemento.EditProject, true);
                    this.currentMemento.EditProject.AllSetCurrentMemento();
                }
            }
        }

        /// <summary>
        /// Attaches each block memento in the nested snapshot to this slot's multi-block, under the
        /// snapshot's own lock. Non-block mementos are traced as errors. With an empty slot nothing
        /// is attached and each block memento is only traced.
        /// </summary>
        private void ConnectMultiSnap(Snapshot multiSnap, bool connect)
        {
            lock (multiSnap.SnapLock())
            {
                foreach (var snapshotMemento in multiSnap.Mementos)
                {
                    var memento = snapshotMemento as MultiAudioProcessingBlockMemento;
                    if (null != memento)
                    {
                        if (null != multiBlock)
                        {
                            memento.ShowBitmap((ProcessingBlockLib.MultiAudioProcessingBlock) multiBlock, connect);
                        }
                        else
                        {
                            snapshotTrace.TraceEvent(TraceEventType.Verbose, 0,
                                "m_iMultiProcessingBlock was NULL for slot {0} {1}", regularity, IncreaseServer);
                        }
                    }
                    else
                    {
                        snapshotTrace.TraceEvent(TraceEventType.Error, 0, "Unexpected memento type in MultiSnap.");
                    }
                }
            }
        }

        void ISnapshottable.Fire()
        {
            (this as ISnapshottable).FireToCrossfade(null, null);
        }

        /// <summary>
        /// Percentage recall is not supported for a rack slot; callers must use Fire or
        /// FireToCrossfade.
        /// </summary>
        void ISnapshottable.FirePercentage(double percentage)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Order matters: the slot content is recalled first, because that may rebuild multiBlock,
        /// and only then are the blocks prepared and block data attached to them. Block data is
        /// injected only when its stored shape matches the live slot. The blocks fire, or crossfade
        /// with this slot's filter arguments, only when automation recall is on.
        /// </summary>
        void ISnapshottable.FireToCrossfade(ISnapshotCrossfadeCollection crossfades,
            SnapshotFilterArgs args)
        {
            if (this.recallInUse)
                RecallSlotContent(this.currentMemento);

            if (null != this.multiBlock)
            {
                ((ISnapshottable) this.multiBlock).PrepareForFire(this.fireId);
                if (this.currentMemento != null &&
                    null != this.currentMemento.EditProject &&
                    null != this.currentMemento.CloseReference)
                {
                    if (DataMatches(this.currentMemento))
                    {
                        ConnectMultiSnap(this.currentMemento.EditProject, true);
                        this.currentMemento.EditProject.AllInjectIncoming();
                    }
                }
            }

            if (this.recallAutomation && null != this.multiBlock)
            {
                if (null == crossfades)
                    ((ISnapshottable) this.multiBlock).Fire();
                else
                    ((ISnapshottable) this.multiBlock).FireToCrossfade(crossfades, this.filterArgs);
            }
        }

        /// <summary>
        /// The result only ever moves from false to true, so callers start it at false and can
        /// accumulate across objects. Against the current snapshot, a missing memento or slot part
        /// counts as (NoType, 0 blocks, no format); for example, an empty slot with no memento
        /// shows no change. Legs per block are not compared here. Against defaults, any content
        /// counts as a change.
        /// </summary>
        void ISnapshottable.PendingChanges(ref bool pendingChanges, ISnapshotFilter filter,
            PendingChangesMode mode)
        {
            var storeSlot = this.storeInUse;
            var storeData = this.storeAutomation;
            if (null != filter)
            {
                storeSlot = filter.Store(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxType);
                storeData = filter.Store(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxParams);
            }
            if (storeSlot || storeData)
            {
                if (PendingChangesMode.FromCurrentSnapshot == mode)
                {
                    lock (this.syncLock)
                    {
                        if (storeSlot)
                        {
                            var blockCount = ((null != multiBlock) ? multiBlock.DisposeQueue() : 0);
                            var recalledBlockCount = (null != currentMemento
                                ? (null != currentMemento.ViewControl ? currentMemento.ViewControl.AddCommand : 0)
                                : 0);

                            // Is this different from the last effect type we selected?
                            var type = this.slotType;
                            var recalledType = (null != currentMemento
                                ? (null != currentMemento.ViewControl ? currentMemento.ViewControl.OrderResource : EffectsRackType.NoType)
                                : EffectsRackType.NoType);

                            // What format are we currently?
                            var formatId = this.InsertIcon();

                            // Was the previously recalled snapshot's format the same as the current one?
                            var recalledFormatId = (null != currentMemento)
                                ? (null != currentMemento.ViewControl ? currentMemento.ViewControl.CleanAspect : null)
                                : null;
                            // Any difference in block count, type or format ends the check at
                            // once; block data is examined only when the slot shape matches.
                            if (((blockCount != recalledBlockCount) || (type != recalledType)) || !FormatIdsEqual(formatId, recalledFormatId))
                            {
                                pendingChanges = true;
                                return;
                            }
                        }

                        if (storeData)
                        {
                            TraceForDebugSlot("Check m_iMultiProcessingBlock for changes");
                            if (null != multiBlock)
                            {
                                ((ISnapshottable) multiBlock).PendingChanges(ref pendingChanges, null, mode);
                            }
                        }
                    }
                }
                else if (PendingChangesMode.FromDefault == mode)
                {
                    lock (this.syncLock)
                    {
                        if (storeSlot && EffectsRackType.NoType != this.slotType)
                        {
                            pendingChanges = true;
                            return;
                        }

                        if (storeData && null != multiBlock)
                        {
                            ((ISnapshottable) multiBlock).PendingChanges(ref pendingChanges, null, mode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two nulls are equal, null and non-null are not, otherwise FormatId.Equals decides.
        /// </summary>
        private static bool FormatIdsEqual(FormatId first, FormatId second)
        {
            if ((first == null) && (second == null))
            {
                return true;
            }
            if ((first == null) || (second == null))
            {
                return false;
            }
            return first.Equals(second);
        }

        /// <summary>
        /// Store, Recall or Both each read the filter, so a non-null filter is needed for those
        /// modes; other modes leave every flag unchanged.
        /// </summary>
        void ISnapshottable.SetFilter(ISnapshotFilter filter, FilterSetMode mode,
            SnapshotFilterArgs args)
        {
            if (mode == FilterSetMode.Store || mode == FilterSetMode.Both)
            {
                this.storeInUse = filter.Store(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxType);
                this.storeAutomation = filter.Store(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxParams);
            }
            if (mode == FilterSetMode.Recall || mode == FilterSetMode.Both)
            {
                this.recallInUse = filter.Recall(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxType);
                this.recallAutomation = filter.Recall(this.regular, AssignerRegularity.PerRackSlot, AutoSection.FxParams);
            }
        }

        #endregion

        #region DspEndpoint

        /// <summary>
        /// Holds the owning slot and relays the slot's leg-count events with the endpoint itself as
        /// sender, so routing subscribers see the endpoint rather than the slot.
        /// </summary>
        private abstract class DspEndpoint
        {
            private readonly EffectsRackSlot slot;

            protected DspEndpoint(EffectsRackSlot slot)
            {
                this.slot = slot;
            }

            protected EffectsRackSlot Slot
            {
                get { return slot; }
            }

            protected void OnSlotNumLegsChanged(object sender, LegsConfigChangeEventArgs args)
            {
                RaiseNumLegsChanged(args);
            }

            public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;

            private void RaiseNumLegsChanged(LegsConfigChangeEventArgs args)
            {
                var handler = NumLegsChanged;
                if (handler != null) handler(this, args);
            }
        }

        #region concrete variants of DspEndpoint

        #region IDspDest

        /// <summary>
        /// Main input destination, index 1. Routing calls here go to RouteInput, so they also route
        /// the leg's input meter and update the cached route.
        /// </summary>
        private sealed class InputDest : DspEndpoint, IDspDest
        {
            private const RoutingAssignerArgs.RoutingPoint Point = RoutingAssignerArgs.RoutingPoint.InputChain;
            private static readonly string routeName = routePointNames[Point];

            public InputDest(EffectsRackSlot slot)
                : base(slot)
            {
                Slot.keywordsAvailable += OnSlotNumLegsChanged;
            }

            #region IDspDest Members

            public int Index
            {
                get { return 1; }
            }

            public string RouteName
            {
                get { return routeName; }
            }

            public RoutingAssignerArgs.RoutingPoint RoutingPoint
            {
                get { return Point; }
            }

            public ILabelsFormat FormatLabeller
            {
                get { return Slot; }
            }

            public int NumLegs()
            {
                return Slot.DeployProcess();
            }

            public bool MakeInputRoute(int inputSlot, int leg)
            {
                return Slot.RouteInput(inputSlot, leg);
            }

            /// <summary>
            /// Clearing routes silence to the leg and records silence in the route cache.
            /// </summary>
            public bool ClearInputRoute(int leg = 0)
            {
                return MakeInputRoute(FixedRoutes.SILENCE, leg);
            }

            public bool ReplaceContext(out int inputSlot, int leg)
            {
                return Slot.ReplaceContext(out inputSlot, leg);
            }

            #endregion
        }

        #endregion

        #region IDspDest, keyInput

        /// <summary>
        /// Key input destination, index 2. Its leg count is the key-input count, and its labeller
        /// is null whenever that count differs from the main leg count.
        /// </summary>
        private sealed class KeyInputDest : DspEndpoint, IDspDest
        {
            private const RoutingAssignerArgs.RoutingPoint Point =
                RoutingAssignerArgs.RoutingPoint.KeyInputInside;

            private static readonly string routeName = routePointNames[Point];

            public KeyInputDest(EffectsRackSlot slot)
                : base(slot)
            {
                Slot.activeVersion += OnSlotNumLegsChanged;
            }

            #region IDspDest Members

            public int Index
            {
                get { return 2; }
            }

            public string RouteName
            {
                get { return routeName; }
            }

            public RoutingAssignerArgs.RoutingPoint RoutingPoint
            {
                get { return Point; }
            }

            public ILabelsFormat FormatLabeller
            {
                get { return Slot.DeleteComponent; }
            }

            public int NumLegs()
            {
                return Slot.ResolveMenuItem();
            }

            public bool MakeInputRoute(int inputSlot, int leg)
            {
                return Slot.RouteKeyInput(inputSlot, leg);
            }

            public bool ClearInputRoute(int leg = 0)
            {
                return MakeInputRoute(FixedRoutes.SILENCE, leg);
            }

            public bool ReplaceContext(out int inputSlot, int leg)
            {
                return Slot.ProcessEditor(out inputSlot, leg);
            }

            #endregion
        }

        #endregion

        #region IDspSource

        /// <summary>
        /// Output source, index 1. It relays both leg-count changes and per-leg output slot
        /// changes, using the same combine-and-retry event pattern as the slot.
        /// </summary>
        private sealed class OutputSource : DspEndpoint, IDspSource
        {
            private const RoutingAssignerArgs.RoutingPoint Point =
                RoutingAssignerArgs.RoutingPoint.OutputChain | RoutingAssignerArgs.RoutingPoint.Pre;

            private static readonly string routeName = routePointNames[Point];
            /// <summary>
            /// Backing field for OutputSlotChanged, written only through the compare-exchange loops
            /// below.
            /// </summary>
            private EventHandler<DspSlotEventArgs> outputSlotChanged;

            public OutputSource(EffectsRackSlot slot)
                : base(slot)
            {
                Slot.keywordsAvailable += OnSlotNumLegsChanged;
                Slot.childTimer += OnSlotOutputSlotChanged;
            }

            #region IDspDest Members

            public int Index
            {
                get { return 1; }
            }

            public string RouteName
            {
                get { return routeName; }
            }

            public RoutingAssignerArgs.RoutingPoint RoutingPoint
            {
                get { return Point; }
            }

            public ILabelsFormat FormatLabeller
            {
                get { return Slot; }
            }

            #endregion

            #region IDspSource Members

            public int NumLegs()
            {
                return Slot.DeployProcess();
            }

            public bool GetDspOutputSlot(out int outputSlot, int leg)
            {
                return Slot.EditContext(out outputSlot, leg);
            }

            public event EventHandler<DspSlotEventArgs> OutputSlotChanged
            {
                add {
                    EventHandler<DspSlotEventArgs> observed, current = outputSlotChanged;
                    do
                    {
                        observed = current;
                        EventHandler<DspSlotEventArgs> combined = (EventHandler<DspSlotEventArgs>)Delegate.Combine(observed, value);
                        current = Interlocked.CompareExchange(
                            ref outputSlotChanged,
                            combined,
                            observed);
                    } while (current != observed);
                }
                remove {
                    EventHandler<DspSlotEventArgs> observed, current = outputSlotChanged;
                    do
                    {
                        observed = current;
                        EventHandler<DspSlotEventArgs> remaining = (EventHandler<DspSlotEventArgs>)Delegate.Remove(observed, value);
                        current = Interlocked.CompareExchange(
                            ref outputSlotChanged,
                            remaining,
                            observed);
                    } while (current != observed);
                }
            }

            #endregion

            private void RaiseOutputSlotChanged(DspSlotEventArgs args)
            {
                var handler = outputSlotChanged;
                if (handler != null) handler(this, args);
            }

            private void OnSlotOutputSlotChanged(object sender, DspSlotEventArgs args)
            {
                RaiseOutputSlotChanged(args);
            }
        }

        #endregion

        #endregion

        #endregion DspEndpoint

        #region Zabstraction-layer 4+1 - effectsrackslotmemento trilogy

        #region EffectsRackSlotMementoTypeAndFormat

        /// <summary>
        /// Type, block count, format and legs per block of a slot, saved by both DataContract and
        /// protobuf serializers. The ProtoMember numbers identify fields in stored data, so
        /// renumbering them would misread existing files.
        /// </summary>
        [ProtoContract]
        [DataContract]
        public class
            EffectsRackSlotMementoTypeAndFormat : ICloneable
        {
            [DataMember]
            [ProtoMember(1)] private EffectsRackType m_effectsRackType;

            [DataMember]
            [ProtoMember(2)] private int m_numBlocks;

            [DataMember]
            [ProtoMember(3)] private FormatId m_formatId;

            [DataMember]
            [ProtoMember(4)] private int? m_numLegsPerBlock;

            /// <summary>
            /// Used only by the serializers.
            /// </summary>
            private EffectsRackSlotMementoTypeAndFormat()
            {
            }

            /// <summary>
            /// Legs per block is passed as a plain int, so code-built instances always have it set;
            /// it is null only after deserializing data that lacks the field.
            /// </summary>
            public EffectsRackSlotMementoTypeAndFormat(EffectsRackType effectsRackType, int numBlocks, int numLegsPerBlock, FormatId formatId)
            {
                this.m_effectsRackType = effectsRackType;
                this.m_numBlocks = numBlocks;
                this.m_numLegsPerBlock = numLegsPerBlock;
                this.m_formatId = formatId;
            }

            public EffectsRackType OrderResource
            {
                get { return this.m_effectsRackType; }
            }

            public int AddCommand
            {
                get { return this.m_numBlocks; }
            }

            public int? CheckComponent
            {
                get { return this.m_numLegsPerBlock; }
            }

            public FormatId CleanAspect
            {
                get { return this.m_formatId; }
            }

            /// <summary>
            /// True only for the blank triple (NoType, 0 blocks, no format); legs per block is not
            /// considered.
            /// </summary>
            public bool SortVector()
            {
                if (this.m_effectsRackType != EffectsRackType.NoType)
                {
                    return false;
                }

                if (this.m_numBlocks != 0)
                {
                    return false;
                }

                if (this.m_formatId != null)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Memberwise copy plus a cloned format id, so the copy can be changed without
            /// affecting the original's format.
            /// </summary>
            public object Clone()
            {
                var memento = (EffectsRackSlotMementoTypeAndFormat) this.MemberwiseClone();
                if (this.m_formatId != null)
                {
                    memento.m_formatId = (FormatId) this.m_formatId.Clone();
                }

                return memento;
            }

            /// <summary>
            /// A missing count falls back to the type's default, so a stored null equals an
            /// explicit default. For example, with a default of 2, null and 2 compare equal.
            /// </summary>
            private int LegsPerBlock()
            {
                if (!this.m_numLegsPerBlock.HasValue)
                {
                    return TextFileEditor.FreeFunction(this.m_effectsRackType);
                }

                return this.m_numLegsPerBlock.Value;
            }

            /// <summary>
            /// Equal when the runtime type, effect type, block count, effective legs per block and
            /// format all match. An instance of a different runtime type is never equal.
            /// </summary>
            public bool QuoteActivity(EffectsRackSlotMementoTypeAndFormat other)
            {
                if (other == null)
                {
                    return false;
                }

                if (other == this)
                {
                    return true;
                }

                if (other.GetType() != this.GetType())
                {
                    return false;
                }

                if (!this.m_effectsRackType.Equals(other.m_effectsRackType))
                {
                    return false;
                }

                if (!this.m_numBlocks.Equals(other.m_numBlocks))
                {
                    return false;
                }

                if (this.LegsPerBlock() != other.LegsPerBlock())
                {
                    return false;
                }

                if (!EffectsRackSlot.FormatIdsEqual(this.m_formatId, other.m_formatId))
                {
                    return false;
                }

                return true;
            }

            public override bool Equals(object other)
            {
                return this.QuoteActivity(other as EffectsRackSlotMementoTypeAndFormat);
            }

            /// <summary>
            /// Legs per block is left out, which keeps the hash consistent: instances that compare
            /// equal share type, block count and format.
            /// </summary>
            public override int GetHashCode()
            {
                var hash = this.m_effectsRackType.GetHashCode() ^
                          this.m_numBlocks.GetHashCode();
                if (this.m_formatId != null)
                {
                    hash ^= this.m_formatId.GetHashCode();
                }

                return hash;
            }

            /// <summary>
            /// For example [X|3|2|F], where a null legs count or a null format prints as an empty
            /// field.
            /// </summary>
            public override string ToString()
            {
                return string.Concat(new object[]
                {
                    "[",
                    this.m_effectsRackType.ToString(), "|",
                    this.m_numBlocks.ToString(), "|",
                    this.m_numLegsPerBlock.ToString(), "|",
                    (this.m_formatId != null) ? this.m_formatId.ToString() : null, "]"
                });
            }

            /// <summary>
            /// Runs before members are read, so data without field 4 leaves legs per block null,
            /// and LegsPerBlock then uses the type default.
            /// </summary>
            [OnDeserializing]
            private void OnDeserializing(StreamingContext context)
            {
                this.m_numLegsPerBlock = null;
            }
        } //EffectsRackSlotMementoTypeAndFormat

        #endregion

        #region EffectsRackSlotMemento

        /// <summary>
        /// A slot memento. Its identity is the slot number. The slot part is what FxType recall
        /// restores, the data part records the shape the block data was stored for, and the nested
        /// snapshot holds block mementos only while the data part exists. The slot link is not
        /// serialized and is restored by ReconnectToThis.
        /// </summary>
        [DataContract]
        [ProtoContract]
        public class EffectsRackSlotMemento : ISnapshotMemento, ICloneable
        {
            [DataMember]
            [ProtoMember(1)] private int m_regular = 0;

            [DataMember]
            [ProtoMember(2)] private EffectsRackSlotMementoTypeAndFormat m_typeAndFormatOfSlot = null;

            [DataMember]
            [ProtoMember(3)] private EffectsRackSlotMementoTypeAndFormat m_typeAndFormatOfData = null;

            [DataMember]
            [ProtoMember(4)] private Snapshot m_multiSnap = null;

            /// <summary>
            /// Null after deserialization until Reconnect finds the slot by its number; most
            /// memento calls do nothing or trace while it is null.
            /// </summary>
            private EffectsRackSlot slot;

            /// <summary>
            /// Stored for the ISnapshotMemento interface; nothing in this class reads it.
            /// </summary>
            private int visitorId;
            /// <summary>
            /// Scratch state used only while PurgeDuplicates runs; both duplicates and
            /// firstBlockMemento are reset to null at its end.
            /// </summary>
            private List<MultiAudioProcessingBlockMemento> duplicates = null;
            private static readonly SeverityTraceSource trace = new SeverityTraceSource("EffectsRackSlotMemento");
            private static int debugRegular = 1;
            private MultiAudioProcessingBlockMemento firstBlockMemento = null;

            protected bool TraceForDebugSlot(string message)
            {
                if (m_regular == debugRegular)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "EffectsRackSlotMemento {0} \"{1}\"", m_regular, message);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Used only by the serializers.
            /// </summary>
            private EffectsRackSlotMemento()
            {
            }

            public EffectsRackSlotMemento(
                EffectsRackSlot rackSlot,
                bool storeSlot,
                bool storeData)
            {
                slot = rackSlot;
                m_regular = rackSlot.regular;

                AddTemplate(storeSlot, storeData);
            }

            /// <summary>
            /// A blank part means (NoType, 0 blocks, no format). The nested snapshot's contents are
            /// not checked here.
            /// </summary>
            public bool ExtractControl()
            {
                // we have a set of changes when there is changes in slot type/amount or changes to the data or the changes map is non-empty
                if (null != m_typeAndFormatOfData && !m_typeAndFormatOfData.SortVector())
                {
                    return true;
                }

                if (null != m_typeAndFormatOfSlot && !m_typeAndFormatOfSlot.SortVector())
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Legs per block is total legs divided by block count with integer division, so 6 legs
            /// over 3 blocks gives 2. An empty slot gives (NoType, 0, 0, no format).
            /// </summary>
            private EffectsRackSlotMementoTypeAndFormat CreateTypeAndFormat(EffectsRackSlot rackSlot)
            {
                return new EffectsRackSlotMementoTypeAndFormat(rackSlot.slotType,
                    null != rackSlot.multiBlock ? rackSlot.multiBlock.DisposeQueue() : 0,
                    null != rackSlot.multiBlock
                        ? rackSlot.multiBlock.RebuildTemplate()/rackSlot.multiBlock.DisposeQueue()
                        : 0,
                    rackSlot.InsertIcon());
            }

            /// <summary>
            /// Storing data always starts a fresh, empty nested snapshot, which the caller fills
            /// with block mementos; without data both the part and the snapshot are null.
            /// </summary>
            public void AddTemplate(bool storeSlot, bool storeData)
            {
                this.m_typeAndFormatOfSlot = storeSlot ? this.CreateTypeAndFormat(slot) : null;
                if (storeData)
                {
                    this.m_typeAndFormatOfData = this.CreateTypeAndFormat(slot);
                    this.m_multiSnap = new Snapshot();
                }
                else
                {
                    this.m_typeAndFormatOfData = null;
                    this.m_multiSnap = null;
                }
            }


            /// <summary>
            /// Replaces the slot part with the live shape unconditionally.
            /// </summary>
            internal void CloneStub(EffectsRackSlot rackSlot)
            {
                m_typeAndFormatOfSlot = CreateTypeAndFormat(rackSlot);
            }

            /// <summary>
            /// Resets the data part and drops all stored block data when the slot's shape has
            /// changed; creates the data part when the memento was stored without one.
            /// </summary>
            internal bool ReplaceVector(EffectsRackSlot rackSlot)
            {
                if (null == m_typeAndFormatOfData || !m_typeAndFormatOfData.QuoteActivity(CreateTypeAndFormat(rackSlot)))
                {
                    m_typeAndFormatOfData = CreateTypeAndFormat(rackSlot);
                    m_multiSnap = new Snapshot();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Requires a data part; callers check CloseReference first.
            /// </summary>
            internal bool ExtractSolution(EffectsRackSlot rackSlot)
            {
                return m_typeAndFormatOfData.QuoteActivity(CreateTypeAndFormat(rackSlot));
            }

            /// <summary>
            /// Requires a slot part; RecallSlotContent checks ViewControl first.
            /// </summary>
            internal bool ReplaceResource(EffectsRackSlot rackSlot)
            {
                return m_typeAndFormatOfSlot.QuoteActivity(CreateTypeAndFormat(rackSlot));
            }

            public EffectsRackSlotMementoTypeAndFormat ViewControl
            {
                get { return this.m_typeAndFormatOfSlot; }
            }

            public EffectsRackSlotMementoTypeAndFormat CloseReference
            {
                get { return this.m_typeAndFormatOfData; }
            }

            public Snapshot EditProject
            {
                get { return this.m_multiSnap; }
            }

            #region ICloneable members

            public object Clone()
            {
                var memento = (EffectsRackSlotMemento) this.MemberwiseClone();
                if (null != this.m_typeAndFormatOfSlot)
                {
                    memento.m_typeAndFormatOfSlot = (EffectsRackSlotMementoTypeAndFormat) this.m_typeAndFormatOfSlot.Clone();
                }

                if (null != this.m_typeAndFormatOfData)
                {
                    memento.m_typeAndFormatOfData = (EffectsRackSlotMementoTypeAndFormat) this.m_typeAndFormatOfData.Clone();
                }

                if (null != this.m_multiSnap)
                {
                    memento.m_multiSnap = (Snapshot) this.m_multiSnap.Clone();
                }

                return memento;
            }

            #endregion

            #region ISnapshotMemento Members

            /// <summary>
            /// Becomes the slot's current memento without applying block data; FireToCrossfade
            /// applies it afterwards.
            /// </summary>
            public void InjectIncoming()
            {
                if (null != this.slot)
                {
                    this.slot.currentMemento = this;
                }
            }

            /// <summary>
            /// Becomes current and, when the shapes match, immediately applies its block data
            /// through ApplyCurrentMemento.
            /// </summary>
            public void SetCurrentMemento()
            {
                if (null != this.slot)
                {
                    this.TraceForDebugSlot(string.Format("Set {0}", this));
                    this.slot.currentMemento = this;
                    this.slot.ApplyCurrentMemento();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SetCurrentMemento: Null effects rack slot!");
                }
            }

            public void ClearSnapshottablesCurrentMemento()
            {
                if (null != slot)
                {
                    TraceForDebugSlot("ClearSnapshottablesCurrentMemento calls ClearCurrentMemento");

                    // When we clear the GUI object we should clear any contained
                    // snapped objects - and flag there is no memento
                    ((ISnapshottable) slot).ClearCurrentMemento();
                }
            }

            /// <summary>
            /// Reconnects by the stored slot number; tryReconnectSlaves has no effect here.
            /// </summary>
            public void Reconnect(bool tryReconnectSlaves)
            {
                ReconnectToThis(m_regular, AssignerRegularity.PerRackSlot);
            }

            /// <summary>
            /// Finds the slot by number through the WindowCollection singleton; regularity is used
            /// only in traces. After a successful lookup the nested block mementos are attached to
            /// that slot's blocks. &amp; evaluates both operands, which makes no difference for
            /// these bools.
            /// </summary>
            public void ReconnectToThis(int regular, AssignerRegularity regularity, bool warningNotExpected = true)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "ReconnectToThis: Regular:{0} Regularity:{1}",
                    regular, regularity);
                slot = Singleton<WindowCollection>.Instance.QuoteDockingPane(regular);
                if ((slot == null) & warningNotExpected)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReconnectToThis failed: regular:{0} regularity:{1} " +
                        "memento:{2}", regular, regularity, this);
                }

                if (null != slot && null != m_multiSnap)
                {
                    slot.ConnectMultiSnap(m_multiSnap, true);
                }
            }

            /// <summary>
            /// Only nested block data is upgraded or downgraded; the slot and data parts are passed
            /// through unchanged.
            /// </summary>
            public void UpgradeDowngrade(ISnapshot snapshot, int automationVersion, UpgradeDowngrade upgradeDowngrade,
                List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
            {
                if (null != m_multiSnap)
                {
                    m_multiSnap.AllUpgradeDowngrade(upgradeDowngrade, automationVersion, upgradeDowngradeMetadata);
                }
            }

            public void InjectForEdit()
            {
                if (null != this.slot)
                {
                    this.slot.editMemento = this;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "InjectForEdit: Null effects rack slot!");
                }
            }

            public void ClearEditMemento()
            {
                if (null != this.slot)
                {
                    this.slot.editMemento = null;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ClearEditMemento: Null effects rack slot!");
                }
            }

            /// <summary>
            /// Delegates to the slot because merging depends on the slot's edit or current memento
            /// and its store flags.
            /// </summary>
            public void MergeChanges(ISnapshot mergeSnapshot, ISnapshotFilter filter, StoreMode storeMode)
            {
                if (null != this.slot)
                {
                    this.slot.FormatAwareMerge(this, mergeSnapshot, filter, storeMode);
                }
            }

            /// <summary>
            /// With excludeRegular true, any slot memento matches regardless of number; otherwise
            /// the numbers must be equal.
            /// </summary>
            public bool SameIdentity(ISnapshotMemento memento, bool excludeRegular)
            {
                var other = memento as EffectsRackSlotMemento;
                if (other == null)
                {
                    return false;
                }

                return (m_regular == other.m_regular) | excludeRegular;
            }

            /// <summary>
            /// When a preamble is given, the comparison is written to the console. Identity, both
            /// parts and then the nested block data must all match.
            /// </summary>
            public bool SameIdentityAndValue(ISnapshotMemento memento, string diagPreamble = null)
            {
                if (diagPreamble != null)
                {
                    Console.WriteLine("{0}EffectsRackSlot SameIdentityAndValue checking {1} against {2}",
                        diagPreamble, this, memento);
                }

                var other = memento as EffectsRackSlotMemento;
                if (null == other)
                {
                    return false;
                }

                if (!this.SameIdentity(memento, false))
                {
                    return false;
                }

                if (!TypeAndFormatEqual(m_typeAndFormatOfSlot,
                        other.m_typeAndFormatOfSlot))
                {
                    return false;
                }

                if (!TypeAndFormatEqual(m_typeAndFormatOfData,
                        other.m_typeAndFormatOfData))
                {
                    return false;
                }

                // Reached only after the data parts match, so both multisnaps exist when the data
                // parts are set, and neither when both were stored without data.
                return null == m_multiSnap ? null == other.m_multiSnap : m_multiSnap.AllSameIdentityAndValue(other.m_multiSnap);
            }

            public int VisitorId
            {
                get { return visitorId; }
                set { visitorId = value; }
            }

            /// <summary>
            /// Null-aware wrapper over QuoteActivity: two nulls are equal, one null is not.
            /// </summary>
            private static bool TypeAndFormatEqual(EffectsRackSlotMementoTypeAndFormat first, EffectsRackSlotMementoTypeAndFormat second)
            {
                if (first == null && second == null)
                {
                    return true;
                }
                if (first == null || second == null)
                {
                    return false;
                }
                return first.QuoteActivity(second);
            }

            /// <summary>
            /// Applies an incoming memento part by part, as the filter's recall flags allow. For
            /// the slot part, a null incoming part clears ours and a differing one is cloned in.
            /// For data, a null incoming part clears ours; an equal shape rolls the nested
            /// snapshots together; a different shape replaces the data part and nested snapshot
            /// with clones. The filter must be non-null.
            /// </summary>
            public void RollModify(ISnapshotMemento rollMem, ISnapshotFilter snapFilt,
                SnapshotFilterArgs filterArgs, bool combineMode)
            {
                var memento = rollMem as EffectsRackSlotMemento;
                if (null != memento)
                {
                    var recallSlot = snapFilt.Recall(this.m_regular, AssignerRegularity.PerRackSlot,
                        AutoSection.FxType);
                    var recallData = snapFilt.Recall(this.m_regular, AssignerRegularity.PerRackSlot,
                        AutoSection.FxParams);
                    if (recallSlot)
                    {
                        if (null == memento.ViewControl)
                        {
                            this.m_typeAndFormatOfSlot = null;
                        }
                        else if (!TypeAndFormatEqual(this.m_typeAndFormatOfSlot,
                                     memento.m_typeAndFormatOfSlot))
                        {
                            this.m_typeAndFormatOfSlot =
                                (EffectsRackSlotMementoTypeAndFormat)
                                    memento.m_typeAndFormatOfSlot.Clone();
                        }
                    }
                    if (recallData)
                    {
                        if (null == memento.CloseReference)
                        {
                            TraceForDebugSlot("RollModify: we should be blank.");
                            this.m_typeAndFormatOfData = null;
                            this.m_multiSnap = null;
                        }
                        else if (TypeAndFormatEqual(this.m_typeAndFormatOfData,
                                     memento.m_typeAndFormatOfData))
                        {
                            TraceForDebugSlot("RollModify: roll up multisnap.");
                            m_multiSnap.RollUp(memento.EditProject, null, null, true, combineMode);
                        }
                        else
                        {
                            TraceForDebugSlot("RollModify: data different, we take it all.");
                            this.m_typeAndFormatOfData =
                                (EffectsRackSlotMementoTypeAndFormat)
                                    memento.CloseReference.Clone();
                            this.m_multiSnap = (Snapshot) memento.m_multiSnap.Clone();
                        }
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "RollModify: Unexpected type of memento {0}", rollMem);
                }
            }

            /// <summary>
            /// Adds a copy only when the memento carries something the filter recalls: a slot part,
            /// or a data part with at least one block memento. The memberwise copy first shares
            /// nested objects, so each recalled part is then replaced by a clone and each part not
            /// recalled is set to null. It returns the added copy, or null when nothing was added.
            /// </summary>
            public ISnapshotMemento RollAdd(ISnapshot snapshot, ISnapshotFilter snapFilt,
                SnapshotFilterArgs filterArgs, bool combineMode)
            {
                var recallSlot = snapFilt.Recall(this.m_regular, AssignerRegularity.PerRackSlot,
                    AutoSection.FxType);
                var recallData = snapFilt.Recall(this.m_regular, AssignerRegularity.PerRackSlot,
                    AutoSection.FxParams);
                if ((recallSlot && (this.m_typeAndFormatOfSlot != null)) ||
                    (recallData && (this.m_typeAndFormatOfData != null) &&
                     (this.m_multiSnap.NumMementos > 0)))
                {
                    var memento = (EffectsRackSlotMemento)
                        this.MemberwiseClone();
                    if (recallSlot)
                    {
                        if (this.m_typeAndFormatOfSlot != null)
                        {
                            memento.m_typeAndFormatOfSlot =
                                (EffectsRackSlotMementoTypeAndFormat)this.m_typeAndFormatOfSlot.Clone();
                        }
                    }
                    else
                    {
                        memento.m_typeAndFormatOfSlot = null;
                    }
                    if (recallData)
                    {
                        if (this.m_typeAndFormatOfData != null)
                        {
                            memento.m_typeAndFormatOfData =
                                (EffectsRackSlotMementoTypeAndFormat)this.m_typeAndFormatOfData.Clone();
                            memento.m_multiSnap = (Snapshot) this.m_multiSnap.Clone();
                        }
                    }
                    else
                    {
                        memento.m_typeAndFormatOfData = null;
                        memento.m_multiSnap = null;
                    }
                    snapshot.Add(memento);
                    return memento;
                }
                return null;
            }

            /// <summary>
            /// Drops whichever parts the filter recalls and returns true when neither part remains,
            /// meaning the memento is empty.
            /// </summary>
            public bool RollRemove(ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs)
            {
                if (snapFilt.Recall(m_regular, AssignerRegularity.PerRackSlot, AutoSection.FxType))
                {
                    m_typeAndFormatOfSlot = null;
                }
                if (snapFilt.Recall(m_regular, AssignerRegularity.PerRackSlot, AutoSection.FxParams))
                {
                    m_typeAndFormatOfData = null;
                    m_multiSnap = null;
                }
                return ((null == m_typeAndFormatOfSlot) && (null == m_typeAndFormatOfData));
            }

            public void Show(string preamble)
            {
                var writeState = slot == null
                    ? "!"
                    : slot.currentMemento == this
                        ? "*"
                        : slot.editMemento == this ? "&" : "+";
                if (slot != null && slot.IncreaseServer != m_regular)
                {
                    writeState += "{@" + slot.IncreaseServer + "}";
                }
                Console.WriteLine("{0}EffectsRackSlot[{1} {2}] SlotType:{3} DataType:{4}", preamble, m_regular,
                    writeState, m_typeAndFormatOfSlot, m_typeAndFormatOfData);
                if (null == m_multiSnap)
                {
                    Console.WriteLine("  {0}MultiSnap null.", preamble);
                }
                else
                {
                    Console.WriteLine("  {0}MultiSnap:", preamble);
                    m_multiSnap.ShowMementos(preamble + "    ");
                }
            }

            public void FireEditMemento()
            {
                if (slot != null)
                {
                    ((ISnapshottable) slot).FireEditMemento();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "FireEditMemento: Null effects rack slot!");
                }
            }

            /// <summary>
            /// Generic storage mementos reach the nested snapshot only for the PerRackObject and
            /// PerDspRackObject regularities and are ignored otherwise. Other memento types are
            /// always passed on.
            /// </summary>
            public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch)
            {
                if (null != m_multiSnap)
                {
                    var snapshotGenericStorageMemento = mementoToMatch as SnapshotStorageGenericStorage.SnapshotGenericStorageMemento;
                    if (snapshotGenericStorageMemento != null &&
                        snapshotGenericStorageMemento.Regularity !=
                        AssignerRegularity.PerRackObject &&
                        snapshotGenericStorageMemento.Regularity != AssignerRegularity.PerDspRackObject)
                    {
                        return;
                    }

                    m_multiSnap.RemoveAllMementosWhichMatchThisMementosIdentity(mementoToMatch);
                }
            }

            /// <summary>
            /// Acts only when this memento is the slot's current one: the slot's link is dropped
            /// and the nested block mementos are told they are going.
            /// </summary>
            public void MementoGoing()
            {
                // This memento is about to be killed - lets remove any non allowed m_iMultiProcessingBlock mementos
                if (slot != null && slot.currentMemento == this)
                {
                    slot.currentMemento = null;
                    m_multiSnap.AllMementoGoing();
                }
            }

            /// <summary>
            /// Two passes. First, all block mementos are merged into the first one and the rest are
            /// removed; for example, 3 block mementos leave 1 holding all their contents and add 2
            /// to the count. Second, the nested snapshot purges duplicate values inside what
            /// remains, adding its own count.
            /// </summary>
            public int PurgeDuplicates()
            {
                var count = 0;

                if (null != m_multiSnap)
                {
                    // Remove all but the first of the duplicate block mementos
                    if (m_multiSnap.NumMementos > 1)
                    {
                        this.firstBlockMemento = null;
                        this.duplicates = new List<MultiAudioProcessingBlockMemento>(m_multiSnap.NumMementos - 1);
                        m_multiSnap.ForEveryMemento(this.CollectDuplicate);

                        if (this.duplicates.Count > 0)
                        {
                            m_multiSnap.RemoveList(this.duplicates);
                            count += duplicates.Count;
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "PurgeDuplicates: Unexpectedly got zero mementos to purge!");
                        }
                    }

                    if (m_multiSnap.NumMementos > 1)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "PurgeDuplicates: Purging left {0} mementos in the multiSnap!", m_multiSnap.NumMementos);
                    }

                    // Our memento container should now only contain one memento which we need to find duplicate properties
                    // of and remove
                    int purge = m_multiSnap.AllPurgeDuplicates(false);

                    this.firstBlockMemento = null;
                    this.duplicates = null;

                    count += purge;
                }

                return count;
            }

            /// <summary>
            /// Callback for ForEveryMemento: the first block memento seen becomes the target, and
            /// each later one is merged into it and queued for removal. Non-block mementos are left
            /// in place.
            /// </summary>
            private void CollectDuplicate(ISnapshotMemento memento)
            {
                var blockMemento = memento as MultiAudioProcessingBlockMemento;
                if (blockMemento != null)
                {
                    if (this.firstBlockMemento == null)
                    {
                        this.firstBlockMemento = blockMemento;
                    }
                    else
                    {
                        this.firstBlockMemento.AddThisMementosMementos(blockMemento);
                        this.duplicates.Add(blockMemento);
                    }
                }
            }

            public int PurgeDefaultValues()
            {
                if (m_multiSnap != null)
                {
                    return m_multiSnap.AllPurgeDefaultValues();
                }
                return 0;
            }

            public int PurgeInvalidMementos()
            {
                if (m_multiSnap != null)
                {
                    return m_multiSnap.AllPurgeInvalidMementos();
                }
                return 0;
            }

            /// <summary>
            /// Only nested block data can be invalid; the parts themselves are not checked.
            /// </summary>
            public bool IsInvalid()
            {
                return m_multiSnap != null && m_multiSnap.AnyInvalidValues();
            }

            /// <summary>
            /// A memento whose parts would change the slot is never default. Otherwise it is
            /// default when it has no nested snapshot, or when all its block data holds default
            /// values.
            /// </summary>
            public bool IsDefaultValue()
            {
                if (ExtractControl())
                {
                    // We're about to use this memento to change o meaningful way so we're not default value
                    return false;
                }

                // We think we're the default if we have no multisnap (and nothing above sets a meaningful change)
                if (m_multiSnap == null)
                {
                    return true;
                }

                return m_multiSnap.AllDefaultValues();
            }

            /// <summary>
            /// Subtracts only nested block data, and only when both mementos have it; a memento of
            /// another type is traced and ignored.
            /// </summary>
            public void Subtract(ISnapshotMemento subtractMemento, string diagPreamble = null)
            {
                if (m_multiSnap != null)
                {
                    var memento = subtractMemento as EffectsRackSlotMemento;
                    if (memento != null)
                    {
                        if (null != memento.EditProject)
                        {
                            m_multiSnap.Subtract(memento.EditProject, (diagPreamble == null) ? null : diagPreamble + "  ");
                        }
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Subtract: Subtract memeto is not the same type.");
                    }
                }
            }

            public void ForEveryMemento(Action<ISnapshotMemento> callback)
            {
                if (m_multiSnap != null)
                {
                    m_multiSnap.ForEveryMemento(callback);
                }
            }

            #endregion ISnapshotMemento members

            #region Serialisation

            /// <summary>
            /// Runs before members are read, so data written without these parts leaves both null.
            /// </summary>
            [OnDeserializing]
            private void OnDeserializing(StreamingContext context)
            {
                m_typeAndFormatOfSlot = null; // Initialise new types to default if we're loading an older file :-D
                m_typeAndFormatOfData = null;
            }

            /// <summary>
            /// Restores the rule that a nested snapshot exists only with a data part, discarding
            /// any loaded without one.
            /// </summary>
            [OnDeserialized]
            private void OnDeserialized(StreamingContext context)
            {
                if (null == this.m_typeAndFormatOfData)
                {
                    this.m_multiSnap = null;
                }
            }

            #endregion Serialisation

            /// <summary>
            /// For example "...EffectsRackSlotMemento[3] SlotType:[X|1|2|] DataType:", where a
            /// missing part prints as empty.
            /// </summary>
            public override string ToString()
            {
                return base.ToString() + "[" + m_regular + "] SlotType:" + m_typeAndFormatOfSlot + " DataType:" +
                       m_typeAndFormatOfData;
            }
        } //EffectsRackSlotMemento

        #endregion

        private enum Revision
        {
            Revision1 = 1,
            Revision2 = 2,
        }

        /// <summary>
        /// Created in the constructor. DisposeConfig is called on it after construction and after
        /// every content or DSP change.
        /// </summary>
        private readonly CommandResolver contentStatus;
        /// <summary>
        /// Published and then has DisableActivity called on it after each content change;
        /// RefreshBlocks calls only DisableActivity.
        /// </summary>
        private readonly PaneInvoker dspDeallocatedStatus;
        /// <summary>
        /// Indexed by leg. Filled only by AllocateMeters and emptied only by ReleaseMeters, so it
        /// is empty when meters were not allocated.
        /// </summary>
        private readonly List<DialogService> inputMeters = new List<DialogService>();
        private readonly List<DialogService> outputMeters = new List<DialogService>();
        /// <summary>
        /// Cached route per main leg, silence by default. DisconnectGroup resizes it on leg-count
        /// changes and re-applies it to new content; RouteInput keeps it current.
        /// </summary>
        private List<int> inputRoutes = new List<int>();
        /// <summary>
        /// Cached key-input route per key-input leg, kept the same way through RouteKeyInput.
        /// </summary>
        private List<int> keyInputRoutes = new List<int>();
        /// <summary>
        /// Exposes Revision1 as the integer 1.
        /// </summary>
        public const int queryCollection = (int) EffectsRackSlot.Revision.Revision1;
        #endregion Zabstraction-layer 4+1 
    }
}
