/*
 * Keeps a function-driven event source's settings in step with settings that arrive through
 * UpdateFromEventArgs, and commits edited copies built from a menu choice, a toggle or a new path
 * number. When FunctionId changes and its regularity is a per-path kind listed in
 * s_specifiableRegularities, AssignPathNameControl links a per-event name control to that path's
 * label and shows the label in PathName. The name controls live in a static dictionary shared by
 * all instances, which is why Dispose unhooks the display handler. The same list of regularities
 * decides CanSpecifyRegular, path-name lookups and how SendNewSettingsFromMenuNode builds the
 * display name.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using Options;

namespace PRIRORA.ViewModel.Events
{
    public class FunctionEventSourceSettings : EventSourceSettings, IFunctionEventModuleSettings
    {
        #region Constructor

        public FunctionEventSourceSettings() : base()
        {
        }
        #endregion

        #region Public Properties

        public NetworkFunctionId FunctionId
        {
            get { return functionId; }
            // A null value is ignored, so FunctionId can never go back to null once it is set;
            // later code dereferences it without a check.
            set
            {
                if (value != null && !value.Equals(functionId))
                {
                    functionId = value;
                    OnPropertyChanged("FunctionId");
                    // CanSpecifyRegular is derived from FunctionId, so it is announced here and
                    // has no setter of its own.
                    OnPropertyChanged("CanSpecifyRegular");

                    AssignPathNameControl();
                }
            }
        }

        public bool CanSpecifyRegular
        {
            get { return IsSpecifiableRegularity(FunctionId); }
        }

        public bool IsSpecifiableRegularity(AssignerRegularity regularity)
        {
            return s_specifiableRegularities.Contains(regularity);
        }

        public bool IsSpecifiableRegularity(FunctionId functionId)
        {
            // A null function id counts as not specifiable, so the menu code can pass ids without
            // checking them first.
            return functionId != null && IsSpecifiableRegularity(functionId.Regularity);
        }

        /// <summary>
        /// Gets or sets the DisplayName property, which is usually set to the NetworkFunctionId's DisplayName unless it's a 
        /// matrix crosspoint and then it's set to "Source: Dest" format
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (value != null && !value.Equals(displayName))
                {
                    displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public bool IgnoreRegular
        {
            get { return ignoreRegular; }
            set
            {
                if (value != ignoreRegular)
                {
                    ignoreRegular = value;
                    OnPropertyChanged("IgnoreRegular");
                }
            }
        }

        #endregion

        #region Implementation of EventFunctionASettingsViewModel

        public string PathName
        {
            get
            {
                return pathName;
            }
            set
            {
                if (pathName == null || !pathName.Equals(value))
                {
                    pathName = value;
                    OnPropertyChanged("PathName");
                }
            }
        }

        /// <summary>
        /// Called only from the FunctionId setter after a non-null value has been stored, which is
        /// what allows the unchecked use of FunctionId below.
        /// </summary>
        private void AssignPathNameControl()
        {
            PathName = "";
            ControlId pathNameControlId = new ControlId("FunctionSourcePathName", AssignerRegularity.PerEvent, EventRoutingId, ModuleRoutingId);
            // The control is created on first use for these routing ids and then shared by every
            // instance with the same ids.
            if (!s_pathNameControls.ContainsKey(pathNameControlId))
                s_pathNameControls[pathNameControlId] = new EventAssignerControl(pathNameControlId);
            // Only the first call subscribes, so changing FunctionId again does not stack
            // handlers.
            if (!displayChangedHandlerSet)
            {
                s_pathNameControls[pathNameControlId].DisplayChanged += OnPathNameDisplayChanged;
                displayChangedHandlerSet = true;
            }

            // Only path-like regularities with a positive path number get a label; otherwise
            // PathName stays empty.
            if (s_specifiableRegularities.Contains(FunctionId.Regularity) && FunctionId.Regular > 0)
            {
                Assigner.TheAssigner.AssignById(pathNameControlId, new NetworkFunctionId(
                    "PathLabel", FunctionId.Regularity, FunctionId.Regular, 0, AssignerFunctionLocation.AudioServer));
                s_pathNameControls[pathNameControlId].RefreshDisplay();
            }
        }

        private void OnPathNameDisplayChanged(object sender, ValueEventArgs e)
        {
            NameDisplayValueEventArgs nameDisplay = e as NameDisplayValueEventArgs;
            // The check is repeated here, so a label arriving after FunctionId has moved to a
            // non-path function does not overwrite the cleared name.
            if (nameDisplay != null && IsSpecifiableRegularity(FunctionId) && FunctionId.Regular > 0)
                PathName = nameDisplay.LongName;
        }

        /// <summary>
        /// Unhooks this object from the shared name control, which would otherwise keep it alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The handler is removed from every shared control, because the static dictionary
            // would otherwise keep this instance alive.
            if (disposing && displayChangedHandlerSet)
            {
                foreach (EventAssignerControl control in s_pathNameControls.Values)
                    control.DisplayChanged -= OnPathNameDisplayChanged;
                displayChangedHandlerSet = false;
            }
            base.Dispose(disposing);
        }

        public override bool IsCompatibleWithEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            return eventArgs is FunctionEventSourceSettingsValueEventArgs ? true : false;
        }

        public override void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            base.UpdateFromEventArgs(eventArgs);
            FunctionEventSourceSettingsValueEventArgs aEventArgs = eventArgs as FunctionEventSourceSettingsValueEventArgs;
            if (aEventArgs != null)
            {
                FunctionId = aEventArgs.FunctionId;
                DisplayName = aEventArgs.DisplayName;
                IgnoreRegular = aEventArgs.IgnoreRegular;
            }
        }

        public IEnumerable<MenuListNode> AssembleFunctionsMenu()
        {
            return Singleton<MenuListsManager>.Instance.AssembleEventSourceMenu();
        }

        /// <summary>
        /// A null node commits a null function id with an empty name. For path functions the plain
        /// item name is used; otherwise the context is joined to the name with a colon, for example
        /// context "Aux 1" and name "Mute" give "Aux 1: Mute", and an empty context gives just the
        /// name. Choosing from the menu always clears IgnoreRegular.
        /// </summary>
        public void SendNewSettingsFromMenuNode(FunctionMenuListNode funcNode)
        {
            FunctionEventSourceSettingsValueEventArgs newSettings
                = new FunctionEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                funcNode?.Item.GetFunctionId(),
                funcNode != null
                    ? (IsSpecifiableRegularity(funcNode.Item.GetFunctionId()) ? funcNode.Item.DisplayName :
                        (string.IsNullOrEmpty(funcNode.Item.ContextDisplay) ? string.Empty : funcNode.Item.ContextDisplay + ": ")
                      + (string.IsNullOrEmpty(funcNode.Item.DisplayNameWithContext)
                        ? funcNode.Item.DisplayName : funcNode.Item.DisplayNameWithContext))
                    : "",
                false, SourceStatusIsIgnored, SourceIsEventTally);

            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }      

        /// <summary>
        /// Commits the current settings with IgnoreRegular flipped; the property changes only when
        /// the settings come back through UpdateFromEventArgs.
        /// </summary>
        public void SendNewSettingsFromTogglingIgnoreRegular()
        {
            FunctionEventSourceSettingsValueEventArgs newSettings
                = new FunctionEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                FunctionId, DisplayName, !IgnoreRegular, SourceStatusIsIgnored, SourceIsEventTally);

            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        /// <summary>
        /// Keeps every part of the current function id except the path number, so FunctionId must
        /// already be set; for example, a channel function on path 3 called with 5 commits the same
        /// function on path 5.
        /// </summary>
        public void SendNewSettingsFromNewRegular(int newRegular)
        {
            NetworkFunctionId newFunctionId = new NetworkFunctionId(FunctionId.Name, FunctionId.Regularity, newRegular, FunctionId.Index, FunctionId.Location);
            FunctionEventSourceSettingsValueEventArgs newSettings
                = new FunctionEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                newFunctionId, DisplayName, IgnoreRegular, SourceStatusIsIgnored, SourceIsEventTally);

            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        #endregion

        #region Implementation of EventSourceSettings

        /// <summary>
        /// Override of this method assembles and commits new event module settings after the ignoring of source status has been changed in this source settings object.
        /// </summary>
        /// <param name="eventIgnoresSourceStatus"></param>
        public override void SendNewSettingsAfterSourceStatusIsIgnoredChanged(bool eventIgnoresSourceStatus)
        {
            FunctionEventSourceSettingsValueEventArgs newSettings
                = new FunctionEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                FunctionId, DisplayName, IgnoreRegular, eventIgnoresSourceStatus, SourceIsEventTally);

            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        /// <summary>
        /// Override of this method assembles and commits new event module settings after the IsDisabled property had been changed in this event module settings object.
        /// </summary>
        /// <param name="eventModuleDisabled"></param>
        public override void SendNewSettingsAfterDisabledChanged(bool eventModuleDisabled)
        {
            // The committed IsEnabled is the opposite of the flag passed in.
            FunctionEventSourceSettingsValueEventArgs newSettings
                = new FunctionEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, !eventModuleDisabled, State,
                FunctionId, DisplayName, IgnoreRegular, SourceStatusIsIgnored, SourceIsEventTally);

            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        #endregion

        #region Private Fields 

        private NetworkFunctionId functionId;
        private string displayName;
        private bool ignoreRegular;

        private static Dictionary<ControlId, EventAssignerControl> s_pathNameControls =
            new Dictionary<ControlId, EventAssignerControl>();

        /// <summary>
        /// Built once when the type is initialised: channel, aux, stem and master are always
        /// present, and the dry, matrix, talkback, solo, track-bus and mix-minus kinds appear only
        /// when their option is on. With every option off the list is just those four kinds.
        /// Options that change later are not picked up.
        /// </summary>
        private static readonly List<AssignerRegularity> s_specifiableRegularities = new IEnumerable<AssignerRegularity>[]
            {
                new[] {AssignerRegularity.PerChan},

                Options.Options.HasDryPaths ? new[] {AssignerRegularity.PerDryChan} : Enumerable.Empty<AssignerRegularity>(),

                new[] {AssignerRegularity.PerAux},

                Options.Options.HasDryPaths ? new[] {AssignerRegularity.PerDryAux} : Enumerable.Empty<AssignerRegularity>(),

                new[] {AssignerRegularity.PerStem},

                Options.Options.HasDryPaths ? new[] {AssignerRegularity.PerDryStem} : Enumerable.Empty<AssignerRegularity>(),

                new[] {AssignerRegularity.PerMaster},

                Options.Options.HasDryPaths ? new[] {AssignerRegularity.PerDryMaster} : Enumerable.Empty<AssignerRegularity>(),

                Options.Options.HasMatrices ? new[] {AssignerRegularity.PerMatrix} : Enumerable.Empty<AssignerRegularity>(),

                Options.Options.HasTalkbackPaths ? new[] {AssignerRegularity.PerTalkbackChan} : Enumerable.Empty<AssignerRegularity>(),

                Options.Options.HasSoloBussesAndChans ? new[] {AssignerRegularity.PerSoloBus} : Enumerable.Empty<AssignerRegularity>(),

                Options.Options.HasTrackBusPaths ? new[] {AssignerRegularity.PerTrackBus} : Enumerable.Empty<AssignerRegularity>(),

                Options.Options.HasMixMinusPaths ? new[] {AssignerRegularity.PerMixMinus} : Enumerable.Empty<AssignerRegularity>()

            }.SelectMany(a => a).ToList();

        private string pathName;
        private bool displayChangedHandlerSet;

        #endregion
    }
}
