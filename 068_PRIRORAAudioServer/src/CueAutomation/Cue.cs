/*
 * Models one automation cue: a scene, three input action slots that can trigger it, nine output
 * action slots it fires, and the cue's number, skip and lock flags, group, notes and
 * auto-transition time. A cue is built either fresh from a name, filters and routing id, or from a
 * CueProjectMemento, and turns back into a memento for saving or deep copying. Given a nonzero
 * routing id it registers a trigger slot domain under the Cues sub-host and registers each
 * routable input destination and output source with the local trigger IO registry, tracking later
 * action builds and removals through events. Most property setters and every scene change raise
 * CueChanged with the cue's UniqueId; TearDown undoes the action and routing setup, and Dispose
 * detaches the action event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf.Meta;
using ConsoleIO = PRIRORA.ConsoleIO;
using NetworkTypes = PRIRORA.NetworkTypes;
using RoutingEngine = PRIRORA.RoutingEngine;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.InputActionLib;
using PRIRORA.Utils.Prirora.OutputActionLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// A cue owns its scene and both action configurations, and its UniqueId, not its cue number,
    /// identifies it in events and firing requests.
    /// </summary>
    public class Cue : IDisposable
    {
        /// <summary>
        /// Zero marks a cue that has no routing id; RoutingId ignores it and ConfigureRouting
        /// returns false for it.
        /// </summary>
        public const int UninitialisedRoutingId = 0;
        /// <summary>
        /// Zero in a memento means "no saved id", so the cue keeps the random id drawn in the
        /// private constructor.
        /// </summary>
        public const int UninitialisedUniqueId = 0;

        private const bool DefaultSkip = false;
        private const bool DefaultLock = false;

        /// <summary>
        /// Fixed slot counts; longer memento arrays are cut to these lengths when loading.
        /// </summary>
        public const int NumInputActions = 3;
        public const int NumOutputActions = 9;

        private bool m_skip;
        private TimecodeInputAction m_triggerTime;
        private readonly MultiInputActionsConfiguration m_inputActions;
        private readonly MultiOutputActionsConfiguration m_outputActions;

        /// <summary>
        /// Shared by every cue and seeded from a new Guid's hash, masked to a non-negative value;
        /// access is locked because Random is not thread-safe.
        /// </summary>
        private static readonly Random s_random = new Random(Guid.NewGuid().GetHashCode() & 0x7FFFFFFF);
        private CueNumber m_cueNumber;
        private readonly Scene m_scene;
        private Timecode m_autoTransitionTime;
        private CueGroupId m_groupId;
        private string m_notes;

        public int UniqueId { get; }

        /// <summary>
        /// Write-once through the RoutingId setter: after a nonzero value is stored, later nonzero
        /// assignments throw.
        /// </summary>
        private ushort m_routingId;

        private const CueOutputActionFirePoint DefaultCueOutputActionFirePoint = CueOutputActionFirePoint.CrossfadeDone;

        /// <summary>
        /// Entry i is the point at which output action slot i fires; the private constructor fills
        /// it to NumOutputActions entries, and only Dispose clears it.
        /// </summary>
        private readonly List<CueOutputActionFirePoint> m_outputActionFirePoints;

        private bool m_locked;

        private const string NotInUseString = "Not in use";

        /// <summary>
        /// Looked up once for all cues; each cue's routing domain address is nested under this
        /// sub-host's address by routing id.
        /// </summary>
        private static SubHost CuesSubHostDomain { get; } = SubHostLookup.Instance.GetSubHost((SubHostID) ConsoleIO.SubHostID.Cues);

        #region Callbacks

        public class CueChangedEventArgs : EventArgs
        {
            public CueChangedEventArgs(int uniqueId)
            {
                UniqueId = uniqueId;
            }

            public int UniqueId { get; private set; }
        }

        /// <summary>
        /// Raised by the Skip, TriggerTime, CueNumber, AutoTransitionTime, GroupId, Notes and
        /// Locked setters and by the scene's SceneChanged event; setters raise it even when the
        /// value is unchanged.
        /// </summary>
        public event EventHandler<CueChangedEventArgs> CueChanged;

        #endregion // Callbacks

        #region Construction and Destruction

        /// <summary>
        /// Shared setup for both public constructors: draws a random UniqueId, creates the action
        /// configurations with FireMe as the input callback, and sets every fire point to
        /// CrossfadeDone.
        /// </summary>
        private Cue()
        {
            lock (s_random)
            {
                UniqueId = s_random.Next();
            }

            m_inputActions = new MultiInputActionsConfiguration(NumInputActions, FireMe);
            m_outputActions = new MultiOutputActionsConfiguration(NumOutputActions);

            m_outputActionFirePoints = new List<CueOutputActionFirePoint>();
            for (int i = 0; i < NumOutputActions; i++)
            {
                m_outputActionFirePoints.Add(DefaultCueOutputActionFirePoint);
            }
        }

        /// <summary>
        /// Builds a new cue with an empty cue number; a zero routingId leaves it unrouted.
        /// </summary>
        public Cue(string name, CrossfadeFilter crossfadeFilter, PerSceneFilter sceneFilter, ushort routingId)
            : this()
        {
            PriroraAssert.Assert(crossfadeFilter != null && sceneFilter != null, "Cue constructor passed null filter.");
            
            // The CueNumber setter also tries to rename the routing domain, but routing is not
            // configured yet, so RoutingDomain is null and no rename happens.
            CueNumber = new CueNumber(null, null);
            m_scene = new Scene(name, crossfadeFilter, sceneFilter);
            m_scene.SceneChanged += SceneChanged;
            ConfigureRouting(routingId);
        }

        /// <summary>
        /// Rebuilds a cue from a saved memento, restoring actions, scene, routing and fire points.
        /// </summary>
        public Cue(CueProjectMemento projectMemento)
            : this()
        {
            m_skip = projectMemento.Skip;
            CueNumber = projectMemento.CueNumber;
            // The trigger time is recreated through InputActionManager with FireMe as its
            // callback, so it fires this cue like the other input actions.
            m_triggerTime = (projectMemento.TriggerTime == null)
                ? null
                : (TimecodeInputAction) InputActionManager.Create(projectMemento.TriggerTime, FireMe);

            if (projectMemento.InputActions != null)
            {
                // For example, five saved input actions configure only slots 0 to 2; with two
                // saved, slot 2 stays unconfigured, and null entries are skipped.
                int c = projectMemento.InputActions.Length;
                if (c > NumInputActions)
                {
                    c = NumInputActions;
                }

                for (int i = 0; i < c; ++i)
                {
                    if (projectMemento.InputActions[i] != null)
                    {
                        InputActions.ConfigureAction(i, projectMemento.InputActions[i]);
                    }
                }
            }

            if (projectMemento.OutputActions != null)
            {
                int c = projectMemento.OutputActions.Length;
                if (c > NumOutputActions)
                {
                    c = NumOutputActions;
                }

                for (int i = 0; i < c; ++i)
                {
                    if (projectMemento.OutputActions[i] != null)
                    {
                        OutputActions.ConfigureAction(i, projectMemento.OutputActions[i]);
                    }
                }
            }

            // A missing scene is replaced with a placeholder so the cue can still be used and
            // listened to.
            if (projectMemento.Scene == null)
            {
                Console.WriteLine("Creating cue from CueProjectMemento: Scene is NULL!");
            }
            m_scene = projectMemento.Scene ?? new Scene("Error Loading", new CrossfadeFilter(), new PerSceneFilter());
            m_scene.SceneChanged += SceneChanged;

            m_autoTransitionTime = projectMemento.AutoTransitionTime;
            m_groupId = projectMemento.GroupId;
            m_notes = projectMemento.Notes;
            // Cleared before ConfigureRouting so the write-once RoutingId setter accepts the saved
            // id.
            m_routingId = UninitialisedRoutingId;
            ConfigureRouting(projectMemento.RoutingId);

            if (projectMemento.UniqueId != UninitialisedUniqueId)
            {
                UniqueId = projectMemento.UniqueId;
            }

            // Copies at most NumOutputActions saved fire points; for example, four saved entries
            // set slots 0 to 3 and slots 4 to 8 keep CrossfadeDone.
            if (projectMemento.OutputActionFirePoints != null)
            {
                for (int i = 0; i < NumOutputActions; i++)
                {
                    if (i >= projectMemento.OutputActionFirePoints.Count)
                    {
                        break;
                    }

                    m_outputActionFirePoints[i] = projectMemento.OutputActionFirePoints[i];
                }
            }
            else
            {
                for (int i = 0; i < m_outputActionFirePoints.Count; i++)
                {
                    m_outputActionFirePoints[i] = DefaultCueOutputActionFirePoint;
                }
            }

            m_locked = projectMemento.Locked;
        }

        #endregion // Construction and Destruction

        #region Public Properties

        /// <summary>
        /// Zero assignments are ignored; assigning a nonzero value when one is already held throws,
        /// even if it is the same value.
        /// </summary>
        public ushort RoutingId
        {
            get { return m_routingId; }
            private set
            {
                if (value == UninitialisedRoutingId)
                {
                    return;
                }

                if (m_routingId != UninitialisedRoutingId)
                {
                    throw new InvalidOperationException("Initialised routing ID may not be changed");
                }

                m_routingId = value;
            }
        }

        /// <summary>
        /// Resolved on each read from the domains manager using the nested address; null while the
        /// cue is unrouted.
        /// </summary>
        public Domain RoutingDomain
        {
            get
            {
                ushort routingId = RoutingId;

                return (routingId == UninitialisedRoutingId)
                    ? null
                    : NetManager.Instance.DomainsManager.GetDomain(CuesSubHostDomain.Address.CreateNested(routingId));
            }
        }

        public bool Skip
        {
            get { return m_skip; }
            set
            {
                m_skip = value;
                RaiseCueChanged();
            }
        }

        public TimecodeInputAction TriggerTime
        {
            get { return m_triggerTime; }
            set
            {
                m_triggerTime = value;
                RaiseCueChanged();
            }
        }

        /// <summary>
        /// The configuration is exposed directly, so callers configure slots on it and
        /// ConfigureRouting's handlers react to the resulting build and destroy events.
        /// </summary>
        public MultiInputActionsConfiguration InputActions
        {
            get { return m_inputActions; }
        }

        public MultiOutputActionsConfiguration OutputActions
        {
            get { return m_outputActions; }
        }

        /// <summary>
        /// Besides raising CueChanged, keeps the routing domain's name equal to the cue number
        /// text.
        /// </summary>
        public CueNumber CueNumber
        {
            get { return m_cueNumber; }
            set
            {
                m_cueNumber = value;
                RaiseCueChanged();
                RefreshRoutingDomainName();
            }
        }

        /// <summary>
        /// Stored on the scene; this setter raises no CueChanged of its own.
        /// </summary>
        public string Name
        {
            get { return m_scene.Name; }
            set { m_scene.Name = value; }
        }

        // Making this 'internal' (and making the the Scene class's constructor 'internal') provides a level of
        // encapsulation of access to the Scene. This is neccessary because it prevents the client (the network layer or
        // associated tests) from holding onto a thread-unsafe reference of the Scene. With this encapsulation access to
        // the Scene by the client has to be proxied through the Cue class.
        internal Scene Scene
        {
            get { return m_scene; }
        }

        /// <summary>
        /// Plain storage with no change event, unlike the other settable properties.
        /// </summary>
        public Snapshot RolledUpSnapshot { get; set; }

        public PerSceneFilter RolledUpFilter { get; set; }

        public Timecode AutoTransitionTime
        {
            get { return m_autoTransitionTime; }
            set
            {
                m_autoTransitionTime = value;
                RaiseCueChanged();
            }
        }

        public CueGroupId GroupId
        {
            get { return m_groupId; }
            set
            {
                m_groupId = value;
                RaiseCueChanged();
            }
        }

        public string Notes
        {
            get { return m_notes; }
            set
            {
                m_notes = value;
                RaiseCueChanged();
            }
        }

        /// <summary>
        /// Returns the live list, so edits made through it change firing behaviour without raising
        /// CueChanged.
        /// </summary>
        public List<CueOutputActionFirePoint> OutputActionFirePoints
        {
            get { return m_outputActionFirePoints; }
        }

        public bool Locked
        {
            get { return m_locked; }
            set
            {
                m_locked = value;
                RaiseCueChanged();
            }
        }
        #endregion // Public Properties

        #region Public Methods

        private void RaiseCueChanged()
        {
            CueChanged?.Invoke(this, new CueChangedEventArgs(UniqueId));
        }

        /// <summary>
        /// Forwards every scene change as a cue change.
        /// </summary>
        private void SceneChanged(object sender, Scene.SceneChangedEventArgs e)
        {
            RaiseCueChanged();
        }

        /// <summary>
        /// Clean up any automation components of the scene. Do not include any parent
        /// components as they may be shared across scenes. This method exists (instead of
        /// just using a destructor because if cues deregister themselves from an external
        /// that can be more coupled than intended - making testing difficult
        /// </summary>
        public void TearDown()
        {
            m_scene.SceneChanged -= SceneChanged;
            DeconfigureIoActions();
            DeconfigureRouting();
        }

        /// <summary>
        /// Flattens the cue into event args, reporting the scene's crossfade as its longest
        /// crossfade time in seconds and a missing trigger time as null.
        /// </summary>
        public CueValueEventArgs CollateCueValueEventArgs()
        {
            return new CueValueEventArgs(
                m_skip,
                m_cueNumber.ToString(),
                UniqueId,
                m_routingId,
                (TimecodeInputActionEventArgs) m_triggerTime?.Settings,
                InputActions.Settings.ToArray(),
                OutputActions.Settings.ToArray(),
                m_scene.Name,
                m_scene.CrossfadeFilter.GetMaxCrossfadeTimeSeconds(),
                m_autoTransitionTime,
                m_groupId,
                m_notes,
                m_locked);
        }

        /// <summary>
        /// Captures the full state for saving, including routing id, UniqueId and lock flag, tagged
        /// with the given automation version.
        /// </summary>
        public CueProjectMemento ProjectMemento(int automationVersion)
        {
            return new CueProjectMemento(true, automationVersion, m_skip, m_cueNumber,
                                         (TimecodeInputActionEventArgs) m_triggerTime?.Settings,
                                         InputActions.Settings.ToArray(), OutputActions.Settings.ToArray(), m_scene,
                                         AutoTransitionTime, m_groupId, m_notes, m_routingId, UniqueId, m_outputActionFirePoints, m_locked);
        }

        /// <summary>
        /// Prints a summary to the console, listing only the valid action settings; the scene's
        /// mementos are printed only when showMementos is true.
        /// </summary>
        public void Show(bool showMementos)
        {
            Console.WriteLine("{0} \"{1}\" [{2}]", m_cueNumber, m_scene.Name, UniqueId);
            Console.WriteLine($"  Skip: {m_skip} Locked: {m_locked}");
            Console.WriteLine("  GroupID: {0}", m_groupId);
            Console.WriteLine("  Input Actions:");
            foreach (InputActionEventArgs inputActionArg in InputActions.ValidSettings)
            {
                Console.WriteLine("    {0}", inputActionArg);
            }
            Console.WriteLine("  Output Actions:");
            foreach (OutputActionEventArgs outputActionArg in OutputActions.ValidSettings)
            {
                Console.WriteLine("    {0}", outputActionArg);
            }
            if (showMementos)
            {
                Console.WriteLine("  Scene:");
                m_scene.ShowMementos("    ");
            }
        }

        /// <summary>
        /// Deep copies through a DataContractSerializer round trip of a memento with zero routing
        /// and unique ids and the lock cleared, so the copy gets a new random UniqueId, no routing
        /// and is unlocked.
        /// </summary>
        [Obsolete("Retained for testing purposes only")]
        public Cue Duplicate()
        {
            Cue duplicatedCue = null;

            CueProjectMemento projectMemento =
                new CueProjectMemento(false, 0, m_skip, m_cueNumber, (TimecodeInputActionEventArgs) m_triggerTime?.Settings,
                                      InputActions.Settings.ToArray(), OutputActions.Settings.ToArray(),
                                      m_scene, AutoTransitionTime, m_groupId, m_notes, UninitialisedRoutingId,
                                      UninitialisedUniqueId, m_outputActionFirePoints, false);

            CueProjectMemento result;
            DataContractSerializer dSer = new DataContractSerializer(typeof (CueProjectMemento));
            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                dSer.WriteObject(memStream, projectMemento);
                memStream.Position = 0;
                result = (CueProjectMemento) dSer.ReadObject(memStream);
            }

            if (result != null)
            {
                duplicatedCue = new Cue(result);
                // Need to restitch these as we've just deep copied them
                duplicatedCue.Scene.AllReconnect(false);
            }

            return duplicatedCue;
        }

        /// <summary>
        /// Same deep copy as Duplicate but through the given protobuf-net model, which must be able
        /// to serialize CueProjectMemento.
        /// </summary>
        public Cue DuplicateUsingProtoBuf(RuntimeTypeModel model)
        {
            Cue duplicatedCue = null;
            CueProjectMemento projectMemento =
                new CueProjectMemento(false, 0, m_skip, m_cueNumber, (TimecodeInputActionEventArgs) m_triggerTime?.Settings,
                                      InputActions.Settings.ToArray(), OutputActions.Settings.ToArray(),
                                      m_scene, AutoTransitionTime, m_groupId, m_notes, UninitialisedRoutingId,
                                      UninitialisedUniqueId, m_outputActionFirePoints, false);

            CueProjectMemento result;
            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
            {
                model.Serialize(memStream, projectMemento);
                memStream.Position = 0;
                result = (CueProjectMemento) model.Deserialize(memStream, null, typeof (CueProjectMemento));
            }

            if (result != null)
            {
                duplicatedCue = new Cue(result);
                // Need to restitch these as we've just deep copied them
                duplicatedCue.Scene.AllReconnect(false);
            }

            return duplicatedCue;
        }

        /// <summary>
        /// Callback for all input actions and the trigger time: passes the cue's UniqueId and the
        /// firing action's Uid to the CueManager; senders that are not InputActions are ignored.
        /// </summary>
        public void FireMe(object o, InputDataEventArgs args)
        {
            InputAction action = o as InputAction;
            if (action != null)
            {
                CueManager.TheCueManager.InputActionRequestFireCue(UniqueId, action.Uid);
            }
        }

        /// <summary>
        /// Fires each output slot that is not bypassed and whose fire point matches;
        /// outputActionBypass needs at least NumOutputActions entries. For example, with bypass[2]
        /// true and all points CrossfadeDone, a CrossfadeDone call fires slots 0, 1 and 3 to 8.
        /// </summary>
        public void RunOutputActions(bool[] outputActionBypass, CueOutputActionFirePoint firePoint)
        {
            for (int i = 0; i < NumOutputActions; i++)
            {
                if (!outputActionBypass[i] && m_outputActionFirePoints[i] == firePoint)
                {
                    OutputActions.FireAction(i);
                }
            }
        }

        /// <summary>
        /// Returns false and does nothing for zero; a second call with a nonzero id throws from the
        /// RoutingId setter, so each cue is routed at most once.
        /// </summary>
        public bool ConfigureRouting(ushort routingId)
        {
            if (routingId == UninitialisedRoutingId)
            {
                return false;
            }

            RoutingId = routingId;

            CueNumber cueNumber = CueNumber;
            // An unnumbered cue's slot is named "Not in use", the same text
            // RefreshRoutingDomainName uses.
            string name = cueNumber != null ? cueNumber.ToString() : NotInUseString;
                
            // Trigger slots are the interconnection point for input actions - as cues let you choose which input action to fire, the
            // input actions live in a shared domain, accessible via the cue's trigger slot.

            Slot triggerDomain = new Slot(CuesSubHostDomain, routingId, name, Arrangement.Input); // trigger slot is write only
            PriroraAssert.Assert(NetManager.Instance.DomainsManager.RegisterDomain(triggerDomain), "failed to register domain.");

            // Handlers cover actions built or removed later; the two Register calls that follow
            // cover actions already configured, such as those restored from a memento.
            InputActions.BuiltAction += OnInputActionsBuiltAction;
            InputActions.DestroyingAction += OnInputActionsDestroyingAction;

            OutputActions.BuiltAction += OnOutputActionsBuiltAction;
            OutputActions.DestroyingAction += OnOutputActionsDestroyingAction;

            RegisterInputActionDests();
            RegisterOutputActionSources();

            return true;
        }

        /// <summary>
        /// Does nothing while the cue is unrouted.
        /// </summary>
        private void RefreshRoutingDomainName()
        {
            CueNumber currentCueNumber = CueNumber;
            Domain domain = RoutingDomain;

            if (domain != null)
            {
                domain.Name = currentCueNumber != null ? currentCueNumber.ToString() : NotInUseString;
            }
        }

        /// <summary>
        /// Registers one IO range for each input slot with a routable destination; slots returning
        /// null are skipped.
        /// </summary>
        private void RegisterInputActionDests()
        {
            foreach (ITriggerSignalDest dest in Enumerable.Range(0, NumInputActions)
                                                          .Select(InputActions.GetRoutableDest)
                                                          .WhereNotNull())
            {
                LocalTriggerIORegistry.Instance.RegisterRange(BuildTriggerSlotIoRange(dest: dest));
            }
        }

        /// <summary>
        /// Registers one IO range for each output slot with a routable source; slots returning null
        /// are skipped.
        /// </summary>
        private void RegisterOutputActionSources()
        {
            foreach (ITriggerSelriFen source in Enumerable.Range(0, NumOutputActions)
                                                              .Select(OutputActions.GetRoutableSource)
                                                              .WhereNotNull())
            {
                LocalTriggerIORegistry.Instance.RegisterRange(BuildTriggerSlotIoRange(source: source));
            }
        }

        /// <summary>
        /// Removes only the slot domain; IO ranges are removed by the destroying handlers as
        /// actions are deconfigured.
        /// </summary>
        private void DeconfigureRouting()
        {
            Domain domain = RoutingDomain;

            if (domain == null)
            {
                return;
            }

            NetManager.Instance.DomainsManager.Deregister(new[] {domain.Address});
        }

        /// <summary>
        /// The trigger time lives in InputActionManager rather than in the slot configuration, so
        /// it is deleted there separately.
        /// </summary>
        private void DeconfigureIoActions()
        {
            if (TriggerTime != null)
            {
                InputActionManager.Delete(TriggerTime.Uid);
                TriggerTime = null;
            }

            m_inputActions.DeconfigureAllActions();
            m_outputActions.DeconfigureAllActions();
        }

        /// <summary>
        /// Each range carries exactly one source or one destination, leaving the other array null;
        /// it throws when the cue has no routing id.
        /// </summary>
        private TriggerSlotIORange BuildTriggerSlotIoRange(ITriggerSelriFen source = null, ITriggerSignalDest dest = null)
        {
            ushort localRoutingId = RoutingId;
            if (localRoutingId == UninitialisedRoutingId)
            {
                throw new InvalidOperationException("Cue has not been configured for routing.");
            }

            return new TriggerSlotIORange(SubHostID.Cues, localRoutingId)
            {
                Sources = source == null ? null : new[] {source},
                Dests = dest == null ? null : new[] {dest}
            };
        }

        /// <summary>
        /// Only routable actions get a range, matching the null filter used by
        /// RegisterInputActionDests.
        /// </summary>
        private void OnInputActionsBuiltAction(object sender, ActionConfigurationEventArgs args)
        {
            if (m_inputActions.GetActionIsRoutable(args.Index))
            {
                ITriggerSignalDest dest = m_inputActions.GetRoutableDest(args.Index);
                LocalTriggerIORegistry.Instance.RegisterRange(BuildTriggerSlotIoRange(dest: dest));
            }
        }

        private void OnOutputActionsBuiltAction(object sender, ActionConfigurationEventArgs args)
        {
            if (m_outputActions.GetActionIsRoutable(args.Index))
            {
                ITriggerSelriFen source = m_outputActions.GetRoutableSource(args.Index);
                LocalTriggerIORegistry.Instance.RegisterRange(BuildTriggerSlotIoRange(source: source));
            }
        }

        /// <summary>
        /// Runs before the action is removed, so its destination can still be read to deregister
        /// the matching range.
        /// </summary>
        private void OnInputActionsDestroyingAction(object sender, ActionConfigurationEventArgs args)
        {
            ITriggerSignalDest dest = m_inputActions.GetRoutableDest(args.Index);

            if (dest != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(BuildTriggerSlotIoRange(dest: dest));
            }
        }

        /// <summary>
        /// Runs before the action is removed, so its source can still be read to deregister the
        /// matching range.
        /// </summary>
        private void OnOutputActionsDestroyingAction(object sender, ActionConfigurationEventArgs args)
        {
            ITriggerSelriFen source = m_outputActions.GetRoutableSource(args.Index);

            if (source != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(BuildTriggerSlotIoRange(source: source));
            }
        }

        #endregion // Public Methods

        #region Disposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the handlers added by ConfigureRouting and disposes both configurations; the
        /// routing domain and trigger time are left to TearDown.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedObjects)
        {
            if (canDisposeManagedObjects)
            {
                m_inputActions.BuiltAction -= OnInputActionsBuiltAction;
                m_inputActions.DestroyingAction -= OnInputActionsDestroyingAction;

                m_outputActions.BuiltAction -= OnOutputActionsBuiltAction;
                m_outputActions.DestroyingAction -= OnOutputActionsDestroyingAction;

                m_inputActions.Dispose();
                m_outputActions.Dispose();

                m_outputActionFirePoints.Clear();
            }
        }

        #endregion
    }
}
