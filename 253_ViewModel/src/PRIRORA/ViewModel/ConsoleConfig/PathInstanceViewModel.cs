using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConfigImportExport;
using PRIRORA.DisplayUtils;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public class PathInstanceViewModel : UIFramework.ViewModel
    {
        /// <summary>
        /// Placeholder names shown for a freshly configured path; RequestUpdateName turns either
        /// one back into an empty name with Default edit status before sending it.
        /// </summary>
        public static string NewPathDefaultName = "-------";
        public static string NewVcaDefaultName = "Vca -";

        /// <summary>
        /// Shared by every instance and cleared before each use, so text from an earlier
        /// construction never ends up in a new instance id.
        /// </summary>
        private static readonly StringBuilder s_stringBuilder = new StringBuilder();
        private static readonly Random s_rnd = new Random();

        /// <summary>
        /// A random non-negative int rendered as text in the assigner-backed constructor; the
        /// mirror and snapshot constructors copy it from their source.
        /// </summary>
        private readonly string _uniqueId; // unique across all paths configuration
        /// <summary>
        /// Set by the last feed-type prepare event; while false, displayed feed values are stored
        /// as 0 instead of the received value.
        /// </summary>
        private bool mFeedTypeOutputValid;
        /// <summary>
        /// Same role as the feed flag for names: while false, a displayed name is stored as an
        /// empty string.
        /// </summary>
        private bool mNameOutputValid;
        private bool _hasPendingChanges;
        private readonly EventAssignerControl _nameControl;
        /// <summary>
        /// The backing instance this mirror listens to; it stays null in the other two
        /// constructors, so RemoveHandlers does nothing for them.
        /// </summary>
        private readonly PathInstanceViewModel mClone;
        /// <summary>
        /// The current page of formats to show, at most as long as the selector list; null until
        /// UpdateSelectableFormats is first called, and RefreshFormatSelectors does nothing before
        /// then.
        /// </summary>
        private FormatId[] mSelectableFormats;
        private PathTypeDetailsViewModel mPathInstanceType;
        private ValueStorage<FormatId> mStorageFormat;
        private ValueStorage<BusFeedPoint> mStorageFeedType;
        private ValueStorage<string> mStorageName;
        private ValueStorage<bool> mStorageHasNoDsp;
        private ValueStorage<bool> mStorageBusControlAsRoutingDestEnabled;
        /// <summary>
        /// -1 marks a path that is not shown (see IsDisplayable and ConfigureForFreeing).
        /// </summary>
        private int _displayNumber;
        private FormatId mFormat;
        private BusFeedPoint mFeedType;
        private readonly int _regular;
        private string _name;
        /// <summary>
        /// Null means the path type has no DSP option; true or false are only set when the type is
        /// DSP-applicable.
        /// </summary>
        private bool? mHasNoDsp;
        private bool busControlAsRoutingDestEnabled;
        private bool _isPathSelected;
        private bool _isNew;
        private bool _isInEdit;
        private bool _wasDeleted;
        private bool _parentUiIsEditable;
        /// <summary>
        /// Fixed page of format selectors, only built by the mirror constructor; null in the other
        /// two constructors, which the selector code checks for.
        /// </summary>
        private readonly List<FormatIdSelectorViewModel> _formatSeletorList;
        private string _pathNameKeyboardTitle;

        /// <summary>
        /// Builds the editable mirror: it copies the stored values of the backing instance and
        /// subscribes to its Storage*Changed events, but only for features the given type has. For
        /// each enabled feature the backing instance's matching storage must exist, since its
        /// StoredValue is read directly. The mirror starts with no pending changes and IsNew false.
        /// </summary>
        public PathInstanceViewModel(PathInstanceViewModel backingDataPathInstanceViewModel,
            PathTypeDetailsViewModel parentCollectionPathsType)
        {
            mClone = backingDataPathInstanceViewModel;
            _uniqueId = backingDataPathInstanceViewModel._uniqueId;
            _regular = backingDataPathInstanceViewModel._regular;
            IsNew = false;
            HasPendingChanges = false;
            PathInstanceType = parentCollectionPathsType;
            PathInstanceType.RestrictedFormatsUpdated += OnRestrictedFormatsUpdated;
            if (PathInstanceType.HasFormat)
            {
                Format = backingDataPathInstanceViewModel.StorageFormat.StoredValue;
                backingDataPathInstanceViewModel.StorageFormatChanged += OnBackingStorageFormatChanged;
            }
            else
            {
                Format = null;
            }
            // Format was assigned before this list exists; UpdateCurrentFormatSelection skips the
            // null list, and the selected marker is applied later when RefreshFormatSelectors
            // runs.
            _formatSeletorList = InitFormatSelectorList();
            if (PathInstanceType.HasFeedPoint)
            {
                FeedType = backingDataPathInstanceViewModel.StorageFeedType.StoredValue;
                backingDataPathInstanceViewModel.StorageFeedTypeChanged += OnBackingStorageFeedTypeChanged;
            }
            else
            {
                FeedType = default(BusFeedPoint);
            }
            if (PathRegularityConfig.HasNameFunction(PathInstanceType.Regularity))
            {
                SetName(backingDataPathInstanceViewModel.StorageName.StoredValue);
                backingDataPathInstanceViewModel.StorageNameChanged += OnBackingStorageNameChanged;
            }
            else
            {
                SetName(string.Empty);
            }
            if (PathInstanceType.IsDspApplicable)
            {
                HasNoDsp = backingDataPathInstanceViewModel.StorageHasNoDsp.StoredValue;
                backingDataPathInstanceViewModel.StorageHasNoDspChanged += OnBackingStorageHasNoDspChanged;
            }
            else
            {
                HasNoDsp = null;
            }
            if (PathInstanceType.BusControlAsRoutingDestEnabled)
            {
                BusControlAsRoutingDestEnabled =
                    backingDataPathInstanceViewModel.StorageBusControlAsRoutingDestEnabled.StoredValue;
                backingDataPathInstanceViewModel.StorageBusControlAsRoutingDestEnabledChanged +=
                    OnBackingStorageBusControlAsRoutingDestEnabledChanged;
            }
            else
            {
                BusControlAsRoutingDestEnabled = false;
            }
        }
        /// <summary>
        /// Builds the assigner-backed instance. For each feature the type supports it creates an
        /// EventAssignerControl, wraps it in a ValueStorage keyed by the instance id and assigns it
        /// to a named function on the audio server; unsupported features leave their storage null.
        /// </summary>
        public PathInstanceViewModel(PathTypeDetailsViewModel pathType, int regular,
            IValueStorageSendStatusFeedback feedback)
        {
            int u = s_rnd.Next();
            _uniqueId = u.ToString();
            PathInstanceType = pathType;
            PathInstanceType.RestrictedFormatsUpdated += OnRestrictedFormatsUpdated;
            _regular = regular;
            // The id is the regularity text followed directly by the regular digits, with no
            // separator, so regular 12 adds "12" to the end of the regularity text.
            s_stringBuilder.Clear();
            s_stringBuilder.Append(PathInstanceType.Regularity.ToString()).Append(regular.ToString());
            string viewModelInstanceId = s_stringBuilder.ToString();
            if (PathInstanceType.HasFormat)
            {
                // Format, feed type and name controls all report through OnAssignerDisplayChanged,
                // which tells them apart by the type of the event arguments.
                EventAssignerControl assignerControl = new EventAssignerControl("PathInstance_FormatControl",
                    PathInstanceType.Regularity, regular, 0);
                assignerControl.DisplayChanged += OnAssignerDisplayChanged;
                StorageFormat = new ValueStorage<FormatId>(assignerControl, viewModelInstanceId, feedback);
                Assigner.TheAssigner.AssignByName(assignerControl, "Format",
                    PathInstanceType.Regularity, regular, 0, AssignerFunctionLocation.AudioServer);
            }
            else
            {
                StorageFormat = null;
            }
            if (PathInstanceType.HasFeedPoint)
            {
                EventAssignerControl assignerControl = new EventAssignerControl("PathInstance_FeedTypeControl",
                    PathInstanceType.Regularity, regular, 0);
                assignerControl.PrepareChanged += OnFeedTypePrepareChanged;
                assignerControl.DisplayChanged += OnAssignerDisplayChanged;
                StorageFeedType = new ValueStorage<BusFeedPoint>(assignerControl, viewModelInstanceId, feedback);
                Assigner.TheAssigner.AssignByName(assignerControl, "DefaultRouteFeed",
                    PathInstanceType.Regularity, regular, 0, AssignerFunctionLocation.AudioServer);
            }
            else
            {
                StorageFeedType = null;
            }
            if (PathRegularityConfig.HasNameFunction(PathInstanceType.Regularity))
            {
                EventAssignerControl assignerControl = new EventAssignerControl("PathInstance_NameControl",
                    PathInstanceType.Regularity, regular, 0);
                // The name control also reports prepare events so the validity flag is set before
                // displayed names are stored.
                assignerControl.PrepareChanged += OnNamePrepareChanged;
                assignerControl.DisplayChanged += OnAssignerDisplayChanged;
                StorageName = new ValueStorage<string>(assignerControl, viewModelInstanceId, feedback);
                Assigner.TheAssigner.AssignByName(assignerControl, "PathLabel",
                    PathInstanceType.Regularity, regular, 0, AssignerFunctionLocation.AudioServer);
                // Every channel name option in priority order gets a handler that refreshes this
                // name control; _nameControl is only set here, so the handler never runs with it
                // null.
                if (PathRegularityConfig.HasChannelNameOption(PathInstanceType.Regularity))
                {
                    foreach (ChannelNameOption channelNameOption in ChannelNameOptionHelper.PriorityOrder)
                    {
                        ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer
                            .CurrentChannelNameOptions[channelNameOption])
                            .ValueChanged += OnChannelNameOptionChanged;
                    }
                    _nameControl = assignerControl;
                }
            }
            else
            {
                StorageName = null;
            }
            if (PathInstanceType.IsDspApplicable)
            {
                EventAssignerControl assignerControl = new EventAssignerControl("PathInstance_HasNoDspControl",
                    PathInstanceType.Regularity, regular, 0);
                assignerControl.DisplayChanged += OnHasNoDspDisplayChanged;
                StorageHasNoDsp = new ValueStorage<bool>(assignerControl, viewModelInstanceId, feedback);
                Assigner.TheAssigner.AssignByName(assignerControl, "DSPDeallocated",
                    PathInstanceType.Regularity, regular, 0, AssignerFunctionLocation.AudioServer);
            }
            else
            {
                StorageHasNoDsp = null;
            }
            if (PathInstanceType.BusControlAsRoutingDestEnabled)
            {
                EventAssignerControl assignerControl = new EventAssignerControl(
                    "PathInstance_BusControlAsRoutingDestEnabled", PathInstanceType.Regularity, regular, 0);
                assignerControl.DisplayChanged += OnBusControlAsRoutingDestEnabledDisplayChanged;
                StorageBusControlAsRoutingDestEnabled =
                    new ValueStorage<bool>(assignerControl, viewModelInstanceId, feedback);
                Assigner.TheAssigner.AssignByName(assignerControl, "PerBusControlEnabled",
                    PathInstanceType.Regularity, regular, 0, AssignerFunctionLocation.AudioServer);
            }
            else
            {
                StorageBusControlAsRoutingDestEnabled = null;
            }
        }
        /// <summary>
        /// Value snapshot: copies format, feed type, name, DSP flag, id, deleted state and routing
        /// flag only. No storages, selector list, path type or subscriptions are set, so members
        /// that use PathInstanceType are not usable on a snapshot.
        /// </summary>
        public PathInstanceViewModel(PathInstanceViewModel pathInstanceToClone)
        {
            mFormat = pathInstanceToClone.Format;
            mFeedType = pathInstanceToClone.FeedType;
            _name = pathInstanceToClone.Name;
            mHasNoDsp = pathInstanceToClone.HasNoDsp;
            _uniqueId = pathInstanceToClone._uniqueId;
            _wasDeleted = pathInstanceToClone.WasDeleted;
            busControlAsRoutingDestEnabled = pathInstanceToClone.BusControlAsRoutingDestEnabled;
        }
        public PathTypeDetailsViewModel PathInstanceType
        {
            get { return mPathInstanceType; }
            private set { mPathInstanceType = value; }
        }
        public ValueStorage<FormatId> StorageFormat
        {
            get { return mStorageFormat; }
            private set { mStorageFormat = value; }
        }
        public ValueStorage<BusFeedPoint> StorageFeedType
        {
            get { return mStorageFeedType; }
            private set { mStorageFeedType = value; }
        }
        public ValueStorage<string> StorageName
        {
            get { return mStorageName; }
            private set { mStorageName = value; }
        }
        public ValueStorage<bool> StorageHasNoDsp
        {
            get { return mStorageHasNoDsp; }
            private set { mStorageHasNoDsp = value; }
        }
        public ValueStorage<bool> StorageBusControlAsRoutingDestEnabled
        {
            get { return mStorageBusControlAsRoutingDestEnabled; }
            private set { mStorageBusControlAsRoutingDestEnabled = value; }
        }
        /// <summary>
        /// Storage*Changed events fire from the assigner-backed instance after a displayed value is
        /// stored; the other change events fire when this instance's own properties change.
        /// </summary>
        public event EventHandler DisplayNumberChanged;
        public event EventHandler StorageFormatChanged;
        public event EventHandler StorageFeedTypeChanged;
        public event EventHandler StorageNameChanged;
        public event EventHandler StorageHasNoDspChanged;
        public event EventHandler StorageBusControlAsRoutingDestEnabledChanged;
        public event EventHandler LocalFormatChanged;
        public event EventHandler FormatChanged;
        public event EventHandler FeedTypeChanged;
        public event EventHandler HasNoDspChanged;
        public event EventHandler LocalHasNoDspChanged;
        public event EventHandler IsBusControlAsRoutingDestEnabledChanged;
        public event EventHandler ToEditChanged;
        public event EventHandler HasLocalPendingChanges;
        public int DisplayNumber
        {
            get { return _displayNumber; }
            set
            {
                if (value != _displayNumber)
                {
                    _displayNumber = value;
                    OnDisplayNumberChanged();
                    OnPropertyChanged("DisplayNumber");
                }
            }
        }
        /// <summary>
        /// True for every display number except the -1 set by ConfigureForFreeing.
        /// </summary>
        public bool IsDisplayable
        {
            get { return DisplayNumber != -1; }
        }
        public FormatId Format
        {
            get { return mFormat; }
            set
            {
                // Equals(object, object) compares null-safely, so setting null over null, or the
                // same format again, raises nothing.
                if (!Equals(mFormat, value))
                {
                    mFormat = value;
                    UpdateCurrentFormatSelection(mFormat);
                    OnFormatChanged();
                    OnPropertyChanged("Format");
                }
            }
        }
        /// <summary>
        /// Null and NoFormatId both count as unformatted.
        /// </summary>
        public bool IsFormatted
        {
            get { return Format != null && !Format.Equals(FormatId.NoFormatId); }
        }
        public bool HasNoDspAssigned
        {
            get { return HasNoDsp.HasValue && HasNoDsp.Value; }
        }
        public BusFeedPoint FeedType
        {
            get { return mFeedType; }
            set
            {
                if (mFeedType == value)
                {
                    return;
                }
                mFeedType = value;
                OnFeedTypeChanged();
                OnPropertyChanged("FeedType");
            }
        }
        public int Regular
        {
            get { return _regular; }
        }
        /// <summary>
        /// Setting through this property marks a local pending change; SetName, used when syncing
        /// from the backing storage, does not.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                SetName(value);
                OnHasLocalPendingChanges();
            }
        }
        public bool? HasNoDsp
        {
            get { return mHasNoDsp; }
            set
            {
                if (HasNoDsp == value)
                {
                    return;
                }
                mHasNoDsp = value;
                OnHasNoDspChanged();
                OnPropertyChanged("HasNoDsp");
            }
        }
        public void ReNotifyHasNoDspProperty()
        {
            OnPropertyChanged("HasNoDsp");
        }
        public bool BusControlAsRoutingDestEnabled
        {
            get { return busControlAsRoutingDestEnabled; }
            set
            {
                if (value == busControlAsRoutingDestEnabled) return;
                busControlAsRoutingDestEnabled = value;
                var handler = IsBusControlAsRoutingDestEnabledChanged;
                handler?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged("BusControlAsRoutingDestEnabled");
            }
        }
        /// <summary>
        /// Only changed through SetSelected, which also sets the keyboard title.
        /// </summary>
        public bool IsPathSelected
        {
            get { return _isPathSelected; }
            private set
            {
                if (value != _isPathSelected)
                {
                    _isPathSelected = value;
                    OnPropertyChanged("IsPathSelected");
                }
            }
        }
        public void SetSelected(bool isSelected)
        {
            IsPathSelected = isSelected;

            // For regular 4 the title is the type name followed by " 4 Name"; deselecting clears
            // it.
            PathNameKeyboardTitle = isSelected
                ? PathInstanceType.TypeName + " " + Regular + " Name"
                : string.Empty;
        }
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                OnPropertyChanged("IsNew");
            }
        }
        public bool WasDeleted
        {
            get { return _wasDeleted; }
            set { _wasDeleted = value; }
        }
        /// <summary>
        /// True only for a deleted path that still has a real format; after ConfigureForFreeing it
        /// is false until a later ConfigureForUse assigns a format.
        /// </summary>
        public bool WasRecycled
        {
            get { return WasDeleted && IsFormatted; }
        }
        public bool IsInEdit
        {
            get { return _isInEdit; }
            set
            {
                if (_isInEdit == value)
                {
                    return;
                }
                _isInEdit = value;
                OnToEditChanged();
                OnPropertyChanged("IsInEdit");
            }
        }
        public bool ParentUiIsEditable
        {
            get { return _parentUiIsEditable; }
            set
            {
                if (value != _parentUiIsEditable)
                {
                    _parentUiIsEditable = value;
                    OnPropertyChanged("ParentUiIsEditable");
                    // Pushes the new editable state to every selector; RefreshFormatSelectors
                    // reapplies it as well, so selectors stay in line after a page change.
                    if (FormatSelectorList != null)
                    {
                        FormatSelectorList.ForEach(UpdateSelectorEditable);
                    }
                }
            }
        }
        /// <summary>
        /// Read from the path type, so every instance of the same type gives the same answer.
        /// </summary>
        public bool PathTypeAllowsEditingOfIndividualPaths
        {
            get { return PathInstanceType.IndividualInstanceEditingAllowed; }
        }
        public bool HasPendingChanges
        {
            get { return _hasPendingChanges; }
            set
            {
                if (_hasPendingChanges != value)
                {
                    _hasPendingChanges = value;
                    OnPropertyChanged("HasPendingChanges");
                }
            }
        }
        public List<FormatIdSelectorViewModel> FormatSelectorList
        {
            get { return _formatSeletorList; }
        }
        public string PathNameKeyboardTitle
        {
            get { return _pathNameKeyboardTitle; }
            private set
            {
                if (_pathNameKeyboardTitle != value)
                {
                    _pathNameKeyboardTitle = value;
                    OnPropertyChanged("PathNameKeyboardTitle");
                }
            }
        }
        /// <summary>
        /// Undoes the subscriptions the mirror constructor added. It removes every backing handler
        /// whether or not it was added, which the event removal tolerates, and the type
        /// subscription is only removed when a backing instance exists.
        /// </summary>
        public void RemoveHandlers()
        {
            if (mClone != null)
            {
                mClone.StorageFormatChanged -= OnBackingStorageFormatChanged;
                mClone.StorageFeedTypeChanged -= OnBackingStorageFeedTypeChanged;
                mClone.StorageNameChanged -= OnBackingStorageNameChanged;
                mClone.StorageHasNoDspChanged -= OnBackingStorageHasNoDspChanged;
                mClone.StorageBusControlAsRoutingDestEnabledChanged -=
                    OnBackingStorageBusControlAsRoutingDestEnabledChanged;
                PathInstanceType.RestrictedFormatsUpdated -= OnRestrictedFormatsUpdated;
            }
        }
        private void OnRestrictedFormatsUpdated()
        {
            RefreshFormatSelectors();
        }
        /// <summary>
        /// Fills the selectors in order from the selectable page. With eight selectors and three
        /// formats, the first three get those formats and the other five get NoFormatId; each is
        /// marked current when it equals Format and available as the path type reports for this
        /// regular.
        /// </summary>
        private void RefreshFormatSelectors()
        {
            if (mSelectableFormats != null)
            {
                int ctr = 0;
                foreach (FormatIdSelectorViewModel formatSelector in FormatSelectorList)
                {
                    FormatId formatId = FormatId.NoFormatId;
                    // ctr only advances while formats remain, so once the page is used up every
                    // later selector gets NoFormatId.
                    if (ctr < mSelectableFormats.Length)
                    {
                        formatId = mSelectableFormats[ctr++];
                    }
                    formatSelector.Update(formatId, formatId.Equals(Format),
                        PathInstanceType.FormatIsAvailableForTypeRegular(formatId, Regular));
                    formatSelector.SetEditable(_parentUiIsEditable);
                }
            }
        }
        /// <summary>
        /// Takes one page of selectable formats and refreshes the selectors. It does nothing on an
        /// instance without a selector list, and more formats than selectors throws
        /// InvalidOperationException, e.g. nine formats for eight selectors.
        /// </summary>
        public void UpdateSelectableFormats(IEnumerable<FormatId> selectableFormatIds)
        {
            if (FormatSelectorList != null)
            {
                FormatId[] selectableIds = selectableFormatIds.ToArray();
                if (selectableIds.Length <= FormatSelectorList.Count)
                {
                    mSelectableFormats = selectableIds;
                    RefreshFormatSelectors();
                }
                else
                {
                    throw new InvalidOperationException(
                        $"Invalid selectable format page size {selectableIds.Length}");
                }
            }
        }
        /// <summary>
        /// Creates PathFormatsPageSize empty selectors, none current and none available, to be
        /// filled by RefreshFormatSelectors.
        /// </summary>
        private List<FormatIdSelectorViewModel> InitFormatSelectorList()
        {
            List<FormatIdSelectorViewModel> selectorList = new List<FormatIdSelectorViewModel>();
            for (int i = 0; i < FormatUtilities.PathFormatsPageSize; i++)
            {
                selectorList.Add(new FormatIdSelectorViewModel(FormatId.NoFormatId,
                    false, false));
            }
            return selectorList;
        }
        /// <summary>
        /// Runs when any channel name option changes, so the name control can redisplay the name
        /// derived from the current options.
        /// </summary>
        private void OnChannelNameOptionChanged(object sender, EventArgs e)
        {
            ((AssignableControl) _nameControl).RefreshDisplay();
        }
        /// <summary>
        /// Records output validity before checking the event type, so the flag is updated for every
        /// prepare event.
        /// </summary>
        private void OnFeedTypePrepareChanged(object sender,
            PrepareEventArgs prepareEventArgs)
        {
            mFeedTypeOutputValid = prepareEventArgs.OutputValid == OutputValidity.OutputValid;
            if (!(prepareEventArgs is BusFeedPrepareEventArgs bfpea))
            {
                return;
            }
            // The feed points live on the shared path type, so only the first prepare event that
            // finds the list null or empty fills it; later events leave it alone.
            if (PathInstanceType.AvailableFeedPoints != null &&
                PathInstanceType.AvailableFeedPoints.Count > 0)
            {
                return;
            }
            foreach (var fp in bfpea.AvailableFeedPoints.Where(IsSelectableFeedPoint))
            {
                PathInstanceType.AddFeedPoint(fp);
            }
        }
        /// <summary>
        /// Leaves out the default value and NoFeedPoint, so only real feed points become
        /// selectable.
        /// </summary>
        private static bool IsSelectableFeedPoint(BusFeedPoint feedPoint)
        {
            return feedPoint != default(BusFeedPoint) && feedPoint != BusFeedPoint.NoFeedPoint;
        }
        private void OnNamePrepareChanged(object sender,
            PrepareEventArgs prepareEventArgs)
        {
            mNameOutputValid = prepareEventArgs.OutputValid == OutputValidity.OutputValid;
        }
        /// <summary>
        /// Shared display handler for format, feed type and name controls. It picks the storage to
        /// update by the type of the event arguments, stores the value and raises the matching
        /// Storage*Changed event with this instance as sender, which mirrors then copy.
        /// </summary>
        private void OnAssignerDisplayChanged(object sender, EventArgs re)
        {
            UpdateUI(() =>
            {
                if (re is FormatIdValueEventArgs fiva)
                {
                    StorageFormat.StoredValue = fiva.FormatIdValue;
                    OnStorageFormatChanged();
                }
                else if (re is BusFeedValueEventArgs fbva)
                {
                    // A feed value is kept only while the last prepare event marked output valid;
                    // otherwise 0 is stored.
                    StorageFeedType.StoredValue = mFeedTypeOutputValid ? fbva.BusFeedValue : 0;
                    OnStorageFeedTypeChanged();
                }
                else if (re is ChannelNameOptionDisplayValueEventArgs nova)
                {
                    // The name comes from the channel name option priority stack rather than from
                    // a single long name.
                    string derivedChannelName = DisplayUtils.DisplayStrings.ChannelNameOptionPriorityStack
                        .GetChannelNameOptionDerivedString(nova);
                    StorageName.StoredValue = mNameOutputValid ? derivedChannelName : string.Empty;
                    OnStorageNameChanged();
                }
                else if (re is NameDisplayValueEventArgs ndva)
                {
                    StorageName.StoredValue = mNameOutputValid ? ndva.LongName : string.Empty;
                    OnStorageNameChanged();
                }
            });
        }
        /// <summary>
        /// The LED state is the stored flag: LedStatus.On means the path has no DSP assigned.
        /// </summary>
        private void OnHasNoDspDisplayChanged(object s, EventArgs re)
        {
            UpdateUI(() =>
            {
                if (re is LedValueEventArgs lva)
                {
                    StorageHasNoDsp.StoredValue = lva.LedStatus == LedStatus.On;
                    OnStorageHasNoDspChanged();
                }
            });
        }
        /// <summary>
        /// Same LED mapping for the routing flag; the storage event is raised inline here.
        /// </summary>
        private void OnBusControlAsRoutingDestEnabledDisplayChanged(object s, EventArgs re)
        {
            UpdateUI(() =>
            {
                if (re is LedValueEventArgs lva)
                {
                    StorageBusControlAsRoutingDestEnabled.StoredValue = lva.LedStatus == LedStatus.On;
                    StorageBusControlAsRoutingDestEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            });
        }
        /// <summary>
        /// Compares with the stored value, not the local Format, so a request for the format
        /// already stored sends nothing. The event carries the inverse of hasNoDsp; there is no
        /// force option. Requires StorageFormat, which exists only on an assigner-backed instance
        /// of a formatted type.
        /// </summary>
        public void RequestUpdateFormat(FormatId newFormat, bool hasNoDsp)
        {
            if (!StorageFormat.StoredValue.Equals(newFormat))
            {
                StorageFormat.SendValueToAssigner(new SetFormatValueEventArgs(newFormat, !hasNoDsp));
            }
        }
        /// <summary>
        /// Requires StorageName. Placeholder names become empty; e.g. "Vca -" is sent as "" with
        /// Default status, and if the stored name is already empty nothing is sent unless
        /// forceUpdate is true. Any other name is sent with User status.
        /// </summary>
        public void RequestUpdateName(string newName, bool forceUpdate = false)
        {
            NameEditStatus nameEditStatus = NameEditStatus.User;
            if (newName == NewPathDefaultName ||
                newName == NewVcaDefaultName)
            {
                newName = "";
                nameEditStatus = NameEditStatus.Default;
            }
            if (!StorageName.StoredValue.Equals(newName) || forceUpdate)
            {
                StorageName.SendValueToAssigner(new LongNameSetValueEventArgs(newName, nameEditStatus));
            }
        }
        /// <summary>
        /// Requires StorageFeedType; sends only when the feed differs from the stored value or
        /// forceUpdate is set.
        /// </summary>
        public void RequestUpdateFeedType(BusFeedPoint newFeedType, bool forceUpdate = false)
        {
            if (!StorageFeedType.StoredValue.Equals(newFeedType) || forceUpdate)
            {
                StorageFeedType.SendValueToAssigner(new BusFeedValueEventArgs(newFeedType));
            }
        }
        /// <summary>
        /// Requires StorageHasNoDsp; true is sent as the On switch value and false as Off.
        /// </summary>
        public void RequestUpdateHasNoDsp(bool hasNoDsp, bool forceUpdate = false)
        {
            if (!StorageHasNoDsp.StoredValue.Equals(hasNoDsp) || forceUpdate)
            {
                SwitchValueEventArgs args = hasNoDsp ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
                StorageHasNoDsp.SendValueToAssigner(args);
            }
        }
        /// <summary>
        /// Requires the routing-flag storage; the flag is sent as On or Off like the DSP switch.
        /// </summary>
        public void RequestUpdateBusControlAsRoutingDestEnabled(bool newBusControlAsRoutingDestEnabled, bool forceUpdate = false)
        {
            if (!StorageBusControlAsRoutingDestEnabled.StoredValue.Equals(newBusControlAsRoutingDestEnabled) || forceUpdate)
            {
                var enabled = newBusControlAsRoutingDestEnabled ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
                StorageBusControlAsRoutingDestEnabled.SendValueToAssigner(enabled);
            }
        }
        /// <summary>
        /// Does nothing while the selector list is null; otherwise exactly the selectors whose id
        /// equals the format are marked current, and none when the format is null.
        /// </summary>
        private void UpdateCurrentFormatSelection(FormatId formatId)
        {
            FormatSelectorList?.ForEach(
            fm =>
                {
                    fm.IsCurrentFormat = fm.Id.Equals(formatId);
                });
        }
        /// <summary>
        /// Captures the component count of the current format before replacing it, 0 when there is
        /// none, and passes it with LocalFormatChanged. Moving from a two-component format to a
        /// six-component one reports 2. Marks a pending change even when the format is unchanged.
        /// </summary>
        public void SetLocalFormat(FormatId newLocalFormatId)
        {
            int oldNumOfComponents = 0;
            if (Format != null)
            {
                oldNumOfComponents = Format.NumComponents;
            }
            Format = newLocalFormatId;
            OnLocalFormatChanged(oldNumOfComponents);
            OnHasLocalPendingChanges();
        }
        public void SetLocalFeedType(BusFeedPoint newLocalFeedType)
        {
            FeedType = newLocalFeedType;
            OnHasLocalPendingChanges();
        }
        public void SetLocalHasNoDsp(bool newHasNoDsp)
        {
            HasNoDsp = newHasNoDsp;
            OnLocalHasNoDspChanged();
            OnHasLocalPendingChanges();
        }
        public void SetLocalBusControlAsRoutingDestEnabled(bool busControlAsRoutingDestEnabled = false)
        {
            BusControlAsRoutingDestEnabled = busControlAsRoutingDestEnabled;
            OnHasLocalPendingChanges();
        }
        /// <summary>
        /// Raises a property change only when the name really changes and never marks a pending
        /// change.
        /// </summary>
        public void SetName(string name)
        {
            if (_name == name)
            {
                return;
            }
            _name = name;
            OnPropertyChanged("Name");
        }
        /// <summary>
        /// Prepares a path for use in a fixed order: format and feed point (each only if the type
        /// has it and a value is given), IsNew, name, display number, then DSP and routing flag.
        /// Each local setter it calls marks a pending change, and the name step always does.
        /// </summary>
        public void ConfigureForUse(FormatId newLocalFormatId, BusFeedPoint? newLocalFeedType,
            int newDisplayNumber, bool hasNoDsp = false, string userName = null, bool newBusControlAsRoutingDestEnabled = false)
        {
            if (PathInstanceType.HasFormat && newLocalFormatId != null)
            {
                SetLocalFormat(newLocalFormatId);
            }
            if (PathInstanceType.HasFeedPoint && newLocalFeedType.HasValue)
            {
                SetLocalFeedType(newLocalFeedType.Value);
            }
            // A path counts as new only when its type name is listed among the collections that
            // can create paths.
            IsNew = ConsoleConfigurationUtils.TypeCollectionsCanCreatePaths.Contains(PathInstanceType.TypeName);
            ConfigureOrResetName(userName);
            DisplayNumber = newDisplayNumber;
            if (PathInstanceType.IsDspApplicable)
            {
                SetLocalHasNoDsp(hasNoDsp);
            }
            // Gated by the regularity config rather than by the type's
            // BusControlAsRoutingDestEnabled flag used by the constructors.
            if (PathRegularityConfig.HasPerBusControlEnableAsRoutingDest(PathInstanceType.Regularity))
            {
                SetLocalBusControlAsRoutingDestEnabled(newBusControlAsRoutingDestEnabled);
            }
        }
        /// <summary>
        /// Null, empty or whitespace-only names are replaced by the placeholder for the type (the
        /// VCA one for VCA paths); the result goes through the Name setter and so marks a pending
        /// change.
        /// </summary>
        public void ConfigureOrResetName(string newLocalName)
        {
            if (string.IsNullOrWhiteSpace(newLocalName))
            {
                newLocalName =
                    PathInstanceType.TypeName == PathTypeName.VCA
                    ? PathInstanceViewModel.NewVcaDefaultName
                    : PathInstanceViewModel.NewPathDefaultName;
            }
            Name = newLocalName;
        }
        /// <summary>
        /// Frees the path: clears the format where the type has one, sets display number -1 so it
        /// is not displayable, leaves edit mode and marks it deleted. Feed type, name and DSP are
        /// left as they are.
        /// </summary>
        public void ConfigureForFreeing()
        {
            if (PathInstanceType.HasFormat)
            {
                SetLocalFormat(FormatId.NoFormatId);
            }
            DisplayNumber = -1;
            IsInEdit = false;
            WasDeleted = true;
        }
        public void Edit(bool isChecked)
        {
            IsInEdit = isChecked;
        }
        /// <summary>
        /// HasNoDsp.Value throws InvalidOperationException when HasNoDsp is null, so this is only
        /// usable on DSP-applicable paths.
        /// </summary>
        public void ToggleDspAllocation()
        {
            SetLocalHasNoDsp(!HasNoDsp.Value);
        }
        /// <summary>
        /// The id followed by "_" and ToString, e.g. the id, then "_'Drums' 3 Format=" and the
        /// format.
        /// </summary>
        public string ToDebugString()
        {
            return _uniqueId + "_" + ToString();
        }
        public override string ToString()
        {
            return String.Format("'{0}' {1} Format={2}", Name, DisplayNumber, Format);
        }
        protected virtual void OnDisplayNumberChanged()
        {
            EventHandler handler = DisplayNumberChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnStorageFormatChanged()
        {
            EventHandler handler = StorageFormatChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnStorageFeedTypeChanged()
        {
            EventHandler handler = StorageFeedTypeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnStorageNameChanged()
        {
            EventHandler handler = StorageNameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnStorageHasNoDspChanged()
        {
            EventHandler handler = StorageHasNoDspChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnLocalFormatChanged(int oldNumOfComponents)
        {
            EventHandler handler = LocalFormatChanged;
            if (handler != null)
            {
                handler(this, new IntValueEventArgs(oldNumOfComponents));
            }
        }
        protected virtual void OnFormatChanged()
        {
            EventHandler handler = FormatChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnFeedTypeChanged()
        {
            EventHandler handler = FeedTypeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnHasNoDspChanged()
        {
            EventHandler handler = HasNoDspChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected virtual void OnLocalHasNoDspChanged()
        {
            EventHandler handler = LocalHasNoDspChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The backing instance raises its Storage*Changed events with itself as sender; any other
        /// sender is ignored. Copying through the property setters raises the local change events
        /// but does not mark pending changes.
        /// </summary>
        private void OnBackingStorageFormatChanged(object sender, EventArgs e)
        {
            PathInstanceViewModel pathInstanceViewModel = sender as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }
            Format = pathInstanceViewModel.StorageFormat.StoredValue;
        }
        private void OnBackingStorageFeedTypeChanged(object sender, EventArgs e)
        {
            PathInstanceViewModel pathInstanceViewModel = sender as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }
            FeedType = pathInstanceViewModel.StorageFeedType.StoredValue;
        }
        private void OnBackingStorageNameChanged(object sender, EventArgs e)
        {
            PathInstanceViewModel pathInstanceViewModel = sender as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }
            SetName(pathInstanceViewModel.StorageName.StoredValue);
        }
        private void OnBackingStorageHasNoDspChanged(object sender, EventArgs e)
        {
            PathInstanceViewModel pathInstanceViewModel = sender as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }
            // The sender's own type decides, so a sender whose type has no DSP option leaves
            // HasNoDsp unchanged.
            if (pathInstanceViewModel.PathInstanceType.IsDspApplicable)
            {
                HasNoDsp = pathInstanceViewModel.StorageHasNoDsp.StoredValue;
            }
        }
        private void OnBackingStorageBusControlAsRoutingDestEnabledChanged(object sender, EventArgs e)
        {
            PathInstanceViewModel pathInstanceViewModel = sender as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }
            BusControlAsRoutingDestEnabled = pathInstanceViewModel.StorageBusControlAsRoutingDestEnabled.StoredValue;
        }
        protected virtual void OnToEditChanged()
        {
            EventHandler handler = ToEditChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Sets HasPendingChanges before raising the event, so handlers already see it as true;
        /// nothing in this class sets it back to false except the mirror constructor.
        /// </summary>
        protected virtual void OnHasLocalPendingChanges()
        {
            HasPendingChanges = true;
            EventHandler handler = HasLocalPendingChanges;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        private void UpdateSelectorEditable(FormatIdSelectorViewModel fm)
        {
            fm.SetEditable(_parentUiIsEditable);
        }
    }
}
