using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using PRIRORA.AudioServer.Snapshots;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;

using ProtoBuf.Meta;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// Provides an interface for a Cue.
    /// </summary>
    public class Cue
    {
        /// <summary>
        /// Initialise random number generator for Unique Id values.
        /// </summary>
        private static readonly Random random = new Random(Guid.NewGuid().GetHashCode() & 0x7FFFFFFF);

        /// <summary>
        /// Constructor for initialising the Unique Id. Non-public.
        /// </summary>
        private Cue()
        {
            // System.Random is not thread-safe, so every constructor call takes this shared lock
            // around Next(). Next() returns a value from 0 up to but not including Int32.MaxValue.
            lock (random)
            {
                UniqueId = random.Next();
            }

            // Early Initialise action collections, so that Project file compatibility is correct i.e. the Project file has 
            // the Input/Output Actions in the correct order.
            inputActions = new MultiInputActionsConfiguration(NumInputActions, FireMe);
            // Both action collections are created here, before any memento data is applied. Later
            // configuration fills existing slots by index rather than adding entries, which keeps
            // the saved order stable.
            outputActions = new MultiOutputActionsConfiguration(NumOutputActions);

            // There is exactly one fire point per output action. RunOutputActions indexes this
            // list in step with OutputActions, so it must always hold NumOutputActions entries.
            outputActionFirePoints = new List<CueOutputActionFirePoint>();
            for (int outputActionFirePointIndex = 0; outputActionFirePointIndex < NumOutputActions; outputActionFirePointIndex++)
            {
                // A brand-new cue fires every output action at Start. A memento with no fire-point
                // data gets End instead (see below).
                outputActionFirePoints.Add(CueOutputActionFirePoint.BeforeSceneRecall);
            }
        }

        /// <summary>
        /// Creates a Cue from a crossfade and filter defauts.
        /// </summary>
        public Cue(CrossfadeFilter crossfadeDefaults, PerSceneFilter filterDefaults, ushort routingId)
            : this()
        {
            // Initialise the cue number
            CueNumber = new CueNumber(null, null);

            // Initialise the scene data.
            scene = new Scene(
                "Scene",
                (CrossfadeFilter)crossfadeDefaults.Clone(),
                filterDefaults != null ? (PerSceneFilter)filterDefaults.Clone() : new PerSceneFilter());

            // If the nested scene changes then transmit our change event too!
            scene.SceneChanged += OnSceneChanged;

            // This runs after the scene and CueNumber are set, so the domain is created with the
            // real cue number. If routingId is 0, nothing is registered and no action hooks are
            // attached.
            ConfigureRouting(routingId);
        }

        /// <summary>
        /// Creates a Cue from a data model.
        /// </summary>
        public Cue(CueProjectMemento projectMemento)
            : this()
        {
            // Copy properties from the data model.
            skip = projectMemento.Skip;
            // The CueNumber setter fires CueChanged and calls UpdateDomainName. At this point
            // RoutingDomain is still null because routingId is 0, so no rename happens. The name
            // is applied when ConfigureRouting creates the domain.
            CueNumber = projectMemento.CueNumber;
            // The trigger time is rebuilt through InputActionManager with FireMe as its callback,
            // so a restored trigger fires this cue. A null entry means the cue has no timecode
            // trigger.
            triggerTime = projectMemento.TriggerTime != null ? (TimecodeInputAction)InputActionManager.Create(projectMemento.TriggerTime, FireMe) : null;

            if (projectMemento.InputActions != null)
            {
                int numInputActions = projectMemento.InputActions.Length;
                // Any extra entries beyond NumInputActions (3) are ignored. For example, a memento
                // holding 5 input actions restores only indices 0 to 2.
                if (numInputActions > NumInputActions)
                {
                    numInputActions = NumInputActions;
                }

                for (int inputActionIndex = 0; inputActionIndex < numInputActions; inputActionIndex++)
                {
                    // A null entry leaves the default action built by the private constructor in
                    // that slot.
                    if (projectMemento.InputActions[inputActionIndex] != null)
                    {
                        InputActions.ConfigureAction(inputActionIndex, projectMemento.InputActions[inputActionIndex]);
                    }
                }
            }

            if (projectMemento.OutputActions != null)
            {
                int numOutputActions = projectMemento.OutputActions.Length;
                // Entries beyond NumOutputActions (9) are dropped in the same way as the input
                // actions.
                if (numOutputActions > NumOutputActions)
                {
                    numOutputActions = NumOutputActions;
                }

                for (int outputActionIndex = 0; outputActionIndex < numOutputActions; outputActionIndex++)
                {
                    if (projectMemento.OutputActions[outputActionIndex] != null)
                    {
                        OutputActions.ConfigureAction(outputActionIndex, projectMemento.OutputActions[outputActionIndex]);
                    }
                }
            }

            if (projectMemento.Scene == null)
            {
                Console.WriteLine("Creating cue from CueProjectMemento: Scene is NULL!");
            }

            // A missing scene is replaced by a placeholder scene, so the cue still loads and later
            // scene access does not hit null.
            scene = projectMemento.Scene ?? new Scene("Error Loading", new CrossfadeFilter(), new PerSceneFilter());

            // If the nested scene changes then transmit our change event too!
            scene.SceneChanged += OnSceneChanged;

            autoTransitionTime = projectMemento.AutoTransitionTime;
            groupId = projectMemento.GroupId;
            notes = projectMemento.Notes;
            // The field must be 0 here so the write-once RoutingId setter inside ConfigureRouting
            // accepts the memento's id. A memento id of 0 leaves the cue without routing.
            routingId = 0;
            ConfigureRouting(projectMemento.RoutingId);

            // Set UniqueId if it's in the memento
            if (projectMemento.UniqueId != UninitialisedUniqueId)
            {
                // The saved id replaces the random one generated in the private constructor.
                // Duplicates are saved with UninitialisedUniqueId, so they keep their fresh random
                // id.
                UniqueId = projectMemento.UniqueId;
            }

            // Populate firePoint if there is actual firePoint data
            if (projectMemento.OutputActionFirePoints != null)
            {
                // The list is copied position by position up to NumOutputActions. Any positions
                // the memento does not cover keep the Start default.
                for (int index = 0; index < NumOutputActions; index++)
                {
                    if (index < projectMemento.OutputActionFirePoints.Count)
                    {
                        outputActionFirePoints[index] = projectMemento.OutputActionFirePoints[index];
                    }
                    else
                    {
                        // For example, a memento with 4 fire points sets indices 0 to 3, and
                        // indices 4 to 8 stay Start.
                        break; // No more fire points in the memento, so break from loop
                    }
                }
            }
            else
            {
                // No fire points in the memento, so set all FirePoints to CueOutputActionFirePoint.SceneEnd
                for (int index = 0; index < outputActionFirePoints.Count; index++)
                {
                    // A memento with no fire-point list is restored with every output action
                    // firing at End, not at the new-cue default of Start.
                    outputActionFirePoints[index] = CueOutputActionFirePoint.SceneEnd;
                }
            }

            // The field is written directly, so restoring the locked state raises no CueChanged
            // event.
            locked = projectMemento.Locked;
        }

        /// <summary>
        /// Event that fires when anything happens within a cue
        /// </summary>
        public event EventHandler<CueChangedEventArgs> CueChanged;

        /// <summary>
        /// Special value for the UniqueId field of a Cue, indicating that the Cue has not been initialised properly.
        ///  - Used to ensure that Cues may only be created through Project file loads, or via the constructors.
        ///  - Used to prevent duplication of existing Cues.
        /// </summary>
        public const Int32 UninitialisedUniqueId = 0;

        /// <summary>
        /// Special value for the RoutingId field of a Cue, indicating that the Cue has not been initialised properly.
        ///  - Used to ensure that Cue(s) exist in a Cue list.
        ///  - Used to prevent duplication of existing Cue(s).
        /// </summary>
        public const Int32 UninitialisedRoutingId = 0;

        /// <summary>
        /// The IO Host underpinning all Cue routable objects.
        /// </summary>
        private static SubHost cuesIOHost
        {
            get { return SubHostLookup.Instance.GetSubHost(SubHostID.Scene); }
        }

        /// <summary>
        /// Gets the set of trigger signal I/O resources associated with the specified trigger I/O host.
        /// </summary>
        private static LocalTriggerIORegistry hostIORegistry
        {
            get { return LocalTriggerIORegistry.Instance; }
        }

        #region Routing

        /// <summary>
        /// Gets the Routing Id.
        /// </summary>
        public ushort RoutingId
        {
            get
            {
                return routingId;
            }

            private set
            {
                // Assigning UninitialisedRoutingId (0) is silently ignored rather than clearing
                // the id.
                if (value == UninitialisedRoutingId)
                {
                    return;
                }

                // The routing id can be set only once, because the domain and IO ranges are keyed
                // on it.
                if (routingId != UninitialisedRoutingId)
                {
                    throw new InvalidOperationException("Initialised routing ID may not be changed");
                }

                routingId = value;
            }
        }

        /// <summary>
        /// Gets the routing domain associated with this Cue
        /// </summary>
        public Domain RoutingDomain
        {
            get
            {
                ushort routingId = RoutingId;
                // While the cue is unrouted there is no domain. Callers such as UpdateDomainName
                // and DeregisterRoutingDomain rely on this null.
                if (routingId == UninitialisedRoutingId)
                {
                    return null;
                }

                // The domain address is rebuilt from the Cues sub-host address and the routing id
                // on every access. It must match the address that ConfigureRouting registered for
                // the Slot.
                Address cueDomainAddress = cuesIOHost.Address.CreateNested(routingId, RoutingAssignerArgs.IoStyle.None);
                return NetManager.Instance.Domains.GetDomain(cueDomainAddress);
            }
        }

        #endregion

        #region Cue Data

        /// <summary>
        /// Cached Skip Flag
        /// </summary>
        private bool skip;

        /// <summary>
        /// Gets or sets the Skip flag.
        /// </summary>
        public bool Skip
        {
            get
            {
                return skip;
            }

            set
            {
                // Set memeber data
                skip = value;
                FireCueChanged();
            }
        }

        /// <summary>
        /// Special Cue Name used to indicate "Not in use" outputs using local-only configuration
        /// </summary>
        private const string NotInUseCueName = "Not in use";

        /// <summary>
        /// Cached Cue Number
        /// </summary>
        private CueNumber cueNumber;

        /// <summary>
        /// Gets or sets the CueNumber.
        /// </summary>
        public CueNumber CueNumber
        {
            get
            {
                return cueNumber;
            }

            set
            {
                // Set memeber data
                cueNumber = value;

                // Send CueChangd Message
                FireCueChanged();

                // Visible CueNumber has changed, update domain name to match
                UpdateDomainName();
            }
        }

        /// <summary>
        /// Name of the cue
        /// </summary>
        public string Name
        {
            get
            {
                return scene.Name;
            }
            set
            {
                scene.Name = value;
            }
        }

        /// <summary>
        /// Cached Trigger Input States
        /// </summary>
        private TimecodeInputAction triggerTime;

        /// <summary>
        /// Gets or sets the Trigger Input states.
        /// </summary>
        public TimecodeInputAction TriggerTime
        {
            get
            {
                return triggerTime;
            }

            set
            {
                // Set memeber data
                triggerTime = value;
                FireCueChanged();
            }
        }

        /// <summary>
        /// The number of Input actions
        /// </summary>
        public const int NumInputActions = 3;

        /// <summary>
        /// Programmable attribute that allows Cue operation to be conditional upon specified inputs.
        /// </summary>
        private MultiInputActionsConfiguration inputActions;

        /// <summary>
        /// Gets the Input states/Trigger Events.
        /// </summary>
        public MultiInputActionsConfiguration InputActions
        {
            get
            {
                return inputActions;
            }
        }

        /// <summary>
        /// The number of OutputActions
        /// </summary>
        public const int NumOutputActions = 9;

        /// <summary>
        /// Programmable attribute that allows Cue operation to be followed by the specified output actions. 
        /// </summary>
        private MultiOutputActionsConfiguration outputActions;

        /// <summary>
        /// Gets the OutputActions.
        /// </summary>
        public MultiOutputActionsConfiguration OutputActions
        {
            get
            {
                return outputActions;
            }
        }

        /// <summary>
        /// The routable trigger destination of the cue's input action at the index (the navigator's input action list).
        /// </summary>
        public ITriggerSignalDest AddCommand(PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs setting, int index)
        {
            return inputActions.GetRoutableDest(index);
        }

        /// <summary>
        /// The routable trigger source of the cue's output action at the index (the navigator's output action list).
        /// </summary>
        public ITriggerSelriFen AddCommand(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs setting, int index)
        {
            return outputActions.GetRoutableSource(index);
        }

        /// <summary>
        /// Initial Scene
        /// </summary>
        private Scene scene;

        /// <summary>
        /// Gets the scene
        /// </summary>
        internal Scene EditSymbol
        {
            get
            {
                return scene;
            }
        }

        /// <summary>
        /// Rolled Up Snacpshot Associated with the Cue
        /// </summary>
        private PRIRORA.AudioServer.Snapshots.Snapshot rolledUpSnapshot;

        /// <summary>
        /// Gets or sets the RolledUpSnapshot
        /// </summary>
        public PRIRORA.AudioServer.Snapshots.Snapshot RolledUpSnapshot
        {
            get
            {
                return rolledUpSnapshot;
            }

            set
            {
                rolledUpSnapshot = value;
            }
        }

        /// <summary>
        /// Rolled Up Filter Associated with the Cue
        /// </summary>
        private PerSceneFilter rolledUpFilter;

        /// <summary>
        /// Gets or sets the RolledUpFileter
        /// </summary>
        public PerSceneFilter RolledUpFilter
        {
            get
            {
                return rolledUpFilter;
            }

            set
            {
                rolledUpFilter = value;
            }
        }

        /// <summary>
        /// Cached Auto Transition Time
        /// </summary>
        private Timecode autoTransitionTime;
        
        /// <summary>
        /// Gets or sets the Auto Transition Time.
        /// </summary>
        public Timecode AutoTransitionTime
        {
            get
            {
                return autoTransitionTime;
            }

            set
            {
                // Set memeber data
                autoTransitionTime = value;
                FireCueChanged();
            }
        }
        
        /// <summary>
        /// Cached Group Id
        /// </summary>
        private CueGroupId groupId;

        /// <summary>
        /// Gets or sets the GroupId.
        /// </summary>
        public CueGroupId GroupId
        {
            get
            {
                return groupId;
            }

            set
            {
                // Set memeber data
                groupId = value;
                FireCueChanged();
            }
        }

        /// <summary>
        /// Cached Notes attached to the cue.
        /// </summary>
        private string notes;

        /// <summary>
        /// Gets or sets the Notes.
        /// </summary>
        public string Notes
        {
            get
            {
                return notes;
            }

            set
            {
                // Set memeber data
                notes = value;
                FireCueChanged();
            }
        }

        /// <summary>
        /// The default output action fire point.
        /// </summary>
        private const CueOutputActionFirePoint FirePointUsedDefault = CueOutputActionFirePoint.BeforeSceneRecall;

        /// <summary>
        /// The Output Action Fire Points
        /// </summary>
        private readonly List<CueOutputActionFirePoint> outputActionFirePoints;

        /// <summary>
        /// Gets the Output Action Fire Points
        /// </summary>
        public List<CueOutputActionFirePoint> OutputActionFirePoints
        {
            get
            {
                return outputActionFirePoints;
            }
        }

        /// <summary>
        /// Locked Flag
        /// </summary>
        private bool locked;

        /// <summary>
        /// Gets or sets the Locked Flag.
        /// </summary>
        public bool Locked
        {
            get
            {
                return locked;
            }

            set
            {
                // Set memeber data
                locked = value;
                FireCueChanged();
            }
        }

        /// <summary>
        /// UniqueId (Immutable)
        /// </summary>
        public readonly int UniqueId;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Fires CueChanged EventHanlder, if enabled.
        /// </summary>
        private void FireCueChanged()
        {
            if (CueChanged != null)
            {
                // Handlers receive only the UniqueId, not the changed value, so they must read the
                // cue again to see what changed.
                CueChanged(this, new CueChangedEventArgs(UniqueId));
            }
        }

        /// <summary>
        /// Scene changed handler
        /// </summary>
        /// <param name="sender">The Scene</param>
        /// <param name="args">Scene changed arguments.</param>
        private void OnSceneChanged(object sender, Scene.SceneChangedEventArgs args)
        {
            FireCueChanged();
        }

        /// <summary>
        /// Cue Changed Event Args
        /// </summary>
        public class CueChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Initializes a new instance of the CueChangedEventArgs class.
            /// </summary>
            /// <param name="uniqueId">The Unique Id of the changed cue</param>
            public CueChangedEventArgs(int uniqueId)
            {
                UniqueId = uniqueId;
            }

            /// <summary>
            /// Gets the Unique Id of the changed cue
            /// </summary>
            public int UniqueId
            {
                get;
                private set;
            }
        }

        #endregion

        /// <summary>
        /// Deconstruct routing hooks. 
        /// </summary>
        public void TearDown()
        {
            // Deregister with scene
            scene.SceneChanged -= OnSceneChanged;

            // Deconfigure actions
            DeconfigureActions();

            // Delete the routing domain
            DeregisterRoutingDomain();
        }

        /// <summary>
        /// For sending to the Audio Engine a compact CueValueEventArgs version of this Cue .
        /// </summary>
        /// <returns>The complete argument.</returns>
        public CueValueEventArgs CollateCueValueEventArgs()
        {
            // This is a compact snapshot for the engine. Unlike the project memento, it carries
            // the scene name and maximum crossfade time in place of the whole scene, and it omits
            // the fire points.
            return new CueValueEventArgs(
                skip,
                cueNumber.ToString(),
                this.UniqueId,
                routingId,
                triggerTime != null? (TimecodeInputActionEventArgs)triggerTime.Settings : null,
                InputActions.Settings.ToArray(),
                OutputActions.Settings.ToArray(),
                scene.Name,
                scene.CrossfadeFilter.GetMaxCrossfadeTimeSeconds(),
                autoTransitionTime,
                groupId,
                notes,
                locked);
        }

        /// <summary>
        /// The project memento.
        /// </summary>
        /// <param name="automationVersion">Automation tool version</param>
        /// <returns>The project memento.</returns>
        public CueProjectMemento ProjectMemento(int automationVersion)
        {
            // The leading true and the real routingId and UniqueId are kept so a reload restores
            // the same identity. The duplicate methods pass false, 0 and UninitialisedUniqueId
            // instead.
            return new CueProjectMemento(
                true,
                automationVersion,
                skip,
                cueNumber,
                triggerTime != null? (TimecodeInputActionEventArgs)triggerTime.Settings : null,
                InputActions.Settings.ToArray(),
                OutputActions.Settings.ToArray(),
                scene,
                AutoTransitionTime,
                groupId,
                notes,
                routingId,
                UniqueId,
                outputActionFirePoints,
                locked);
        }

        /// <summary>
        /// Display information about a cue for debugging purposes.
        /// </summary>
        /// <param name="showMementos">Specify true to show information about memento objects in the cue.</param>
        public void Show(bool showMementos)
        {
            Console.WriteLine("{0} \"{1}\" [{2}]", cueNumber, scene.Name, UniqueId);
            Console.WriteLine($"  Skip: {skip} Locked: {locked}");
            Console.WriteLine("  GroupID: {0}", groupId);
            Console.WriteLine("  Input Actions:");
            foreach (InputActionEventArgs actionEventArgs in InputActions.ValidSettings)
            {
                Console.WriteLine("    {0}", actionEventArgs);
            }

            Console.WriteLine("  Output Actions:");
            foreach (OutputActionEventArgs actionEventArgs in OutputActions.ValidSettings)
            {
                Console.WriteLine("    {0}", actionEventArgs);
            }

            if (showMementos)
            {
                // Show scene if enabled.
                Console.WriteLine("  Scene:");
                scene.ShowMementos("    ");
            }
        }

        /// <summary>
        /// Create a duplicate of this cue.
        /// Obsoleted in favour of DuplicateUsingProtoBuf().
        /// </summary>
        /// <returns>The cue.</returns>
        [Obsolete]
        public Cue Duplicate()
        {
            Cue duplicatedCue = null;

            // Add the create a serialisable data stub and copy data into it
            CueProjectMemento cloneMemento = new CueProjectMemento(false, 0, skip, cueNumber, triggerTime != null ? (TimecodeInputActionEventArgs)triggerTime.Settings : null, InputActions.Settings.ToArray(), OutputActions.Settings.ToArray(), scene,
                AutoTransitionTime, groupId, notes, 0, UninitialisedUniqueId, outputActionFirePoints, false);

            // Convert the cue to a data stream via a serialiser
            CueProjectMemento serialisedCueMemento;
            DataContractSerializer serialiser = new DataContractSerializer(typeof(CueProjectMemento));
            using (MemoryStream stream = new MemoryStream())
            {
                serialiser.WriteObject(stream, cloneMemento);
                // The stream must be rewound to the start before reading back what was just
                // written.
                stream.Position = 0;
                serialisedCueMemento = (CueProjectMemento)serialiser.ReadObject(stream);
            }

            // Create a new cue with the existing settings
            if (serialisedCueMemento != null)
            {
                duplicatedCue = new Cue(serialisedCueMemento);
                // The rebuilt scene is reconnected with false before the copy is returned.
                duplicatedCue.EditSymbol.AllReconnect(false);
            }

            return duplicatedCue;
        }

        /// <summary>
        /// Replaces Duplicate() above Create a duplicate of this cue. Creates a new Memento then instantiates it as a new Cue.
        /// </summary>
        /// <returns>The Duplicated Cue.</returns>
        public Cue DuplicateUsingProtoBuf(RuntimeTypeModel model)
        {
            Cue duplicatedCue = null;

            // Add the create a serialisable data stub and copy data into it
            CueProjectMemento cloneMemento = new CueProjectMemento(false, 0, skip, cueNumber, triggerTime != null ? (TimecodeInputActionEventArgs)triggerTime.Settings : null, InputActions.Settings.ToArray(), OutputActions.Settings.ToArray(), scene,
                AutoTransitionTime, groupId, notes, 0, UninitialisedUniqueId, outputActionFirePoints, false);

            // Convert the cue to a data stream via ProtoBuff, then make a new Memento of the Cue variety:
            CueProjectMemento serialisedCueMemento;
            using (MemoryStream stream = new MemoryStream())
            {
                // The caller's RuntimeTypeModel must know CueProjectMemento and every type nested
                // in it, or the round trip fails.
                model.Serialize(stream, cloneMemento);
                // The stream is rewound so Deserialize reads from the start of the bytes just
                // written.
                stream.Position = 0;
                serialisedCueMemento = (CueProjectMemento)model.Deserialize(stream, null, typeof(CueProjectMemento));
            }

            // Create a new cue with the existing settings
            if (serialisedCueMemento != null)
            {
                duplicatedCue = new Cue(serialisedCueMemento);
                // As in Duplicate, the copy's scene is reconnected before it is handed back.
                duplicatedCue.EditSymbol.AllReconnect(false);
            }

            return duplicatedCue;
        }

        /// <summary>
        /// Perform the event action.
        /// </summary>
        /// <param name="sender">Originator of the event.</param>
        /// <param name="eventArgs">Event arguments that describe the event.</param>
        public void FireMe(object sender, InputDataEventArgs eventArgs)
        {
            // Only senders that are an InputAction can request a fire. Any other sender is
            // ignored, because the action's Uid is needed by CueManager.
            InputAction action = sender as InputAction;
            if (action != null)
            {
                CueManager.Instance.InputActionRequestFireCue(this.UniqueId, action.Uid);
            }
        }

        /// <summary>
        /// Output actions for a cue.
        /// </summary>
        /// <param name="outputActionBypass">Flag array to optionally cancel output actions.</param>
        /// <param name="firePoint">Specify the firing point to use.</param>
        public void RunOutputActions(bool[] outputActionBypass, CueOutputActionFirePoint firePoint)
        {
            for (int outputActionIndex = 0; outputActionIndex < NumOutputActions; outputActionIndex++)
            {
                // outputActionBypass must hold at least NumOutputActions (9) entries, or indexing
                // throws. An action fires only if it is not bypassed and its fire point equals
                // firePoint.
                if (!outputActionBypass[outputActionIndex] &&
                    (outputActionFirePoints[outputActionIndex] == firePoint))
                {
                    OutputActions.FireAction(outputActionIndex);
                }
            }
        }

        /// <summary>
        /// Cached Routing Id
        /// </summary>
        private ushort routingId;

        /// <summary>
        /// Configure the cue to be used with the overall currently selected hardware.
        /// </summary>
        /// <param name="routingId">Routing Id of this cue.</param>
        public bool ConfigureRouting(ushort routingId)
        {
            // Terminate if passed any UninitialisedRoutingId
            if (routingId == UninitialisedRoutingId)
            {
                // An uninitialised id leaves the cue unrouted and reports false. No domain is
                // registered and no hooks are attached.
                return false;
            }

            // Set the routing id
            RoutingId = routingId;

            // Create a domain for the routing system.
            string cueName = cueNumber != null ? cueNumber.ToString() : NotInUseCueName;
            // The domain name follows the visible cue number, or "Not in use" when there is none.
            // UpdateDomainName keeps it in step afterwards.
            Domain cueIoDomain = new Slot(cuesIOHost, routingId, cueName, Arrangement.Unspecified);

            // Register the IO Domain
            NetManager.Instance.Domains.Register(cueIoDomain);

            // Add the hooks so the trigger action is called.
            inputActions.BuiltAction += OnInputActionBuilt;
            // From now on, building or destroying an action registers or deregisters its IO range.
            // Calling this method twice would attach each handler twice.
            inputActions.DestroyingAction += OnInputActionDestroying;

            outputActions.BuiltAction += OnOutputActionBuilt;
            outputActions.DestroyingAction += OnOutputActionDestroying;

            // Actions built before the hooks were attached raised no event, so their routable
            // ports are registered here explicitly.
            RegisterInputActionDests();

            // Now register the output action sources.
            RegisterOutputActionSources();

            return true;
        }

        /// <summary>
        /// Update the cue's routing domain to reflect changes to the cue's visible cue number.
        /// </summary>
        private void UpdateDomainName()
        {
            // get the cue's visible name.
            CueNumber visibleName = this.CueNumber;

            // get the cue's routing domain.
            Domain routingDomain = RoutingDomain;

            // if we have a routing domain...
            if (routingDomain != null)
            {
                // The same null-number fallback as ConfigureRouting is used, so the name matches
                // the one given at registration.
                routingDomain.Name = visibleName != null ? visibleName.ToString() : NotInUseCueName;
            }
        }

        /// <summary>
        /// Register the routable destinations of all input actions.
        /// </summary>
        private void RegisterInputActionDests()
        {
            // Only actions that expose a routable destination produce a range. Null resources are
            // filtered out.
            var hostIosSet = Enumerable.Range(0, NumInputActions) // get the indices of all input actions...
                .Select(index => inputActions.GetRoutableDest(index)) // get the resource for each input action index.
                .WhereNotNull();

            // Make any required hardware changes to enable local or remote i/o ports for the cue.
            foreach (ITriggerSignalDest localDest in hostIosSet)
            {
                // Input-action ranges carry only a destination, so the source is null.
                hostIORegistry.RegisterRange(MakeIORange(null, localDest));
            }
        }

        /// <summary>
        /// Register the routable sources of all output actions.
        /// </summary>
        private void RegisterOutputActionSources()
        {
            var engineIosSet = Enumerable.Range(0, NumOutputActions) // get the indices of all output actions...
                                         .Select(index => outputActions.GetRoutableSource(index)) // get the resource for each output action index.
                                         .WhereNotNull();

            // Make any required hardware changes to enable local or remote i/o ports for a relay.
            foreach (ITriggerSelriFen localSrc in engineIosSet)
            {
                // Output-action ranges carry only a source, so the destination is null.
                hostIORegistry.RegisterRange(MakeIORange(localSrc, null));
            }
        }

        /// <summary>
        /// Deregister this cue's routing domain.
        /// </summary>
        private void DeregisterRoutingDomain()
        {
            if (RoutingDomain == null)
            {
                return;
            }

            // RoutingDomain recomputes the address on each access. The routing id is write-once,
            // so it matches the one checked above.
            NetManager.Instance.Domains.Deregister(RoutingDomain.Address);
        }

        /// <summary>
        /// Deconfigure the trigger time and all input and output actions.
        /// </summary>
        private void DeconfigureActions()
        {
            // Deconfigure whatever use of global input actions is employed by this instance (if any).
            if (this.TriggerTime != null)
            {
                // The global timecode action is deleted first. The setter then fires CueChanged
                // with TriggerTime already null.
                InputActionManager.Delete(this.TriggerTime.Uid);
                this.TriggerTime = null;
            }

            // stop observing input action settings.
            InputActions.DeconfigureAllActions();

            // stop observing output action settings.
            OutputActions.DeconfigureAllActions();
        }

        /// <summary>
        /// Gets a pair of I/O ranges where one refers to a real-time source port and the other to a host side destination port.
        /// At least one of the ports must be non-null.
        /// </summary>
        /// <param name="sourcePort">Source port for a cue pulse message.</param>
        /// <param name="destPort">Destination post (eg typically for a cue trigger request).</param>
        /// <returns>The I/O range, which represents a "pairing"/relationship between the source port and destination port.</returns>
        private TriggerSlotIORange MakeIORange(ITriggerSelriFen sourcePort = null, ITriggerSignalDest destPort = null)
        {
            // Obtain the routing id.
            ushort ioIndex = RoutingId;
            // Ranges are keyed on the routing id, so building one for an unrouted cue is an error
            // rather than a range at index 0.
            if (ioIndex == UninitialisedRoutingId)
            {
                throw new InvalidOperationException(@"Cue has not been configured for routing.");
            }

            // Create a new IO Range.
            var cueIoRange = new TriggerSlotIORange(SubHostID.Scene, ioIndex)
            {
                Sources = sourcePort != null ? new[] {sourcePort} : null,
                Dests = destPort != null ? new[] {destPort} : null
            };

            return cueIoRange;
        }

        /// <summary>
        /// Input action built action handler.
        /// </summary>
        private void OnInputActionBuilt(object sender, ActionConfigurationEventArgs args)
        {
            // Only routable actions register a range. Non-routable ones need no IO entry.
            if (inputActions.GetActionIsRoutable(args.Index))
            {
                ITriggerSignalDest destPort = inputActions.GetRoutableDest(args.Index);
                hostIORegistry.RegisterRange(MakeIORange(null, destPort));
            }
        }

        /// <summary>
        /// Output action built action event handler.
        /// </summary>
        private void OnOutputActionBuilt(object sender, ActionConfigurationEventArgs args)
        {
            // if now configured with a routable output action...
            if (outputActions.GetActionIsRoutable(args.Index))
            {
                ITriggerSelriFen sourcePort = outputActions.GetRoutableSource(args.Index);
                hostIORegistry.RegisterRange(MakeIORange(sourcePort, null));
            }
        }

        /// <summary>
        /// Input action destroying action event handler.
        /// </summary>
        private void OnInputActionDestroying(object sender, ActionConfigurationEventArgs args)
        {
            // The event fires before the action is removed, so its port can still be read and the
            // matching range deregistered.
            ITriggerSignalDest destPort = inputActions.GetRoutableDest(args.Index);
            if (destPort != null)
            {
                hostIORegistry.DeregisterRange(MakeIORange(null, destPort));
            }
        }

        /// <summary>
        /// Output action destroying action event handler.
        /// </summary>
        private void OnOutputActionDestroying(object sender, ActionConfigurationEventArgs args)
        {
            ITriggerSelriFen sourcePort = outputActions.GetRoutableSource(args.Index);
            // A null source means the action was not routable and so registered no range.
            if (sourcePort != null)
            {
                hostIORegistry.DeregisterRange(MakeIORange(sourcePort, null));
            }
        }
    }
}
