/*
 * Describes one path type for console configuration. From the type name it derives a regularity,
 * and from lookup tables whether paths are formatted, have feed points, allow Dsp and are standard
 * configurable, plus which formats are allowed. Format checks go from per-regular restrictions to
 * the type's restricted set and then its blacklist. Two integer assigner controls, bound in
 * LoadInScope, drive the slave limits through their change handlers, while
 * MaxAvailableInUsePathsChanged caps the formatted-master limit from another control. Feed points
 * are added through UpdateUI and reported by AvailableFeedPointsChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.ConfigImportExport;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using static PRIRORA.ViewModel.ConsoleConfig.ConsoleConfigurationUtils;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    public class PathTypeDetailsViewModel : UIFramework.ViewModel, ILoadsInAssignerScope
    {
        #region fields
        private readonly IntAssignerControlViewModel _maxDspSlaves;
        private readonly IntAssignerControlViewModel _maxInUseSlaves;
        private HashSet<FormatId> _restrictedFormatsCollection;
        private HashSet<FormatId> _blacklistedFormatsCollection;
        private Dictionary<int, FormatId[]> perRegularRestrictions;
        private ObservableCollection<BusFeedPoint> availableFeedPoints;
        private bool _isStandardConfigurable;
        private bool _hasFeedPoint;
        private bool _hasFormat;
        private bool _isDspApplicable;
        private int _maximumPathsSlaves;
        private int _maximumInUsePathsSlaves;
        private int _maximumFormattedMasters;
        private bool _busControlAsRoutingDestEnabled;
        private bool isEditable;
        #endregion

        #region constructor
        public PathTypeDetailsViewModel(PathTypeName typeName)
        {
            TypeName = typeName;

            AvailableFeedPoints = new ObservableCollection<BusFeedPoint>();

            // Regularity must be set first, because every flag and limit below is derived from it.
            Regularity = PathTypeRegularityByName[TypeName];
            IsEditable = true;

            // Regularity.Max() is the starting limit for formatted masters and, below, for both
            // slave limits.
            MaximumFormattedMastersAllowed = Regularity.Max();
            HasFormat = Regularity.IsFormattedPath();
            HasFeedPoint = PathRegularityConfig.IsBusRoutingDest(Regularity) && PathRegularityConfig.HasDefaultFeedPointAsRoutingDest(Regularity);
            // VCA counts as Dsp-applicable even when it is absent from TypesDspIsApplicable.
            IsDspApplicable = TypesDspIsApplicable.Contains(typeName) || typeName.Equals(PathTypeName.VCA);
            // Both builders throw InvalidOperationException if a format name yields a null id, so
            // one unknown format name stops construction.
            MakeRestrictedFormatsForType();
            MakeBlacklistedFormatsForType();

            IsStandardConfigurablePathType = StandardConfigurablePaths.Contains(Regularity);

            // These starting limits are replaced at the end of the constructor, when the handlers
            // copy each control's current IntValue.
            MaximumPathSlavesAllowed = MaximumFormattedMastersAllowed;
            MaximumInUsePathSlavesAllowed = MaximumFormattedMastersAllowed;

            BusControlAsRoutingDestEnabled = PathRegularityConfig.HasPerBusControlEnableAsRoutingDest(Regularity);

            // The assignments inside the call set the readonly fields, so they exist before the
            // handlers are attached and then invoked once by hand.
            AddChildren(_maxDspSlaves = new IntAssignerControlViewModel(0),
                _maxInUseSlaves = new IntAssignerControlViewModel(0));
            _maxDspSlaves.IntValueChanged += OnMaxDspSlavesChanged;
            OnMaxDspSlavesChanged(this, EventArgs.Empty);

            _maxInUseSlaves.IntValueChanged += OnMaxInUseSlavesChanged;
            OnMaxInUseSlavesChanged(this, EventArgs.Empty);
        }
        #endregion

        #region public properties
        public PathTypeName TypeName { get; private set; }

        public AssignerRegularity Regularity { get; private set; }

        public bool IndividualInstanceEditingAllowed => TypeCollectionsCanEditSeparatePaths.Contains(TypeName);

        /// <summary>
        /// True only when the restricted set exists and is non-empty; a null or empty set counts as
        /// unrestricted.
        /// </summary>
        public bool IsFormattingRestrictedForAllRegulars => RestrictedFormatsCollection?.Any() == true;

        public HashSet<FormatId> RestrictedFormatsCollection
        {
            get => _restrictedFormatsCollection;
            // Also announces IsFormattingRestrictedForAllRegulars, which is derived from this set.
            private set
            {
                _restrictedFormatsCollection = value;

                OnPropertyChanged(nameof(RestrictedFormatsCollection));
                OnPropertyChanged(nameof(IsFormattingRestrictedForAllRegulars));
            }
        }

        public HashSet<FormatId> BlacklistedFormatsCollection
        {
            get => _blacklistedFormatsCollection;
            private set
            {
                _blacklistedFormatsCollection = value;
            }
        }

        /// <summary>
        /// Raised only by SetPerRegularRestrictedFormats, after the map is replaced.
        /// </summary>
        public event Action RestrictedFormatsUpdated;

        public ObservableCollection<BusFeedPoint> AvailableFeedPoints
        {
            get => availableFeedPoints;
            set
            {
                availableFeedPoints = value;

                OnPropertyChanged(nameof(AvailableFeedPoints));
            }
        }

        /// <summary>
        /// Returns NoFeedPoint when the type has no feed point or none are available; otherwise it
        /// returns the matching available entry, or default(BusFeedPoint) when the parsed value is
        /// not in the list.
        /// </summary>
        public BusFeedPoint this[string busFeedPointName]
        {
            get
            {
                if (!HasFeedPoint)
                {
                    return BusFeedPoint.NoFeedPoint;
                }

                // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
                // is not a member and ArgumentNullException for null.
                object busFeedPoint = Enum.Parse(typeof(BusFeedPoint), busFeedPointName);

                if (busFeedPoint == null)
                {
                    return BusFeedPoint.NoFeedPoint;
                }

                if (AvailableFeedPoints == null || AvailableFeedPoints?.Count == 0)
                {
                    return BusFeedPoint.NoFeedPoint;
                }

                lock (AvailableFeedPoints)
                {
                    return AvailableFeedPoints.FirstOrDefault(feedPoint => feedPoint == (BusFeedPoint) busFeedPoint);
                }
            }
        }

        public bool IsStandardConfigurablePathType
        {
            get => _isStandardConfigurable;
            private set
            {
                _isStandardConfigurable = value;
                OnPropertyChanged(nameof(IsStandardConfigurablePathType));
            }
        }

        public bool HasFeedPoint
        {
            get => _hasFeedPoint;
            private set
            {
                _hasFeedPoint = value;
                OnPropertyChanged(nameof(HasFeedPoint));
            }
        }

        public bool HasFormat
        {
            get => _hasFormat;
            private set
            {
                _hasFormat = value;
                OnPropertyChanged(nameof(HasFormat));
            }
        }

        public bool IsDspApplicable
        {
            get => _isDspApplicable;
            private set
            {
                _isDspApplicable = value;
                OnPropertyChanged(nameof(IsDspApplicable));
            }
        }

        public int MaximumPathSlavesAllowed
        {
            get => _maximumPathsSlaves;
            set
            {
                // Equal values return early, so MaximumPathSlavesAllowedChanged fires only on a
                // real change.
                if (value == _maximumPathsSlaves) return;

                _maximumPathsSlaves = value;

                OnPropertyChanged(nameof(MaximumPathSlavesAllowed));
                OnMaximumPathSlavesAllowedChanged();
            }
        }

        public int MaximumInUsePathSlavesAllowed
        {
            get => _maximumInUsePathsSlaves;
            set
            {
                // There is no equality check, so every assignment raises a notification, even for
                // the same value.
                _maximumInUsePathsSlaves = value;

                OnPropertyChanged(nameof(MaximumInUsePathSlavesAllowed));
            }
        }

        public int MaximumFormattedMastersAllowed
        {
            get => _maximumFormattedMasters;
            private set
            {
                _maximumFormattedMasters = value;

                OnPropertyChanged(nameof(MaximumFormattedMastersAllowed));
            }
        }

        public bool BusControlAsRoutingDestEnabled
        {
            get => _busControlAsRoutingDestEnabled;
            private set
            {
                _busControlAsRoutingDestEnabled = value;

                OnPropertyChanged(nameof(BusControlAsRoutingDestEnabled));
            }
        }

        public bool IsEditable
        {
            get => isEditable;
            // Only this class and derived types can change it; the constructor starts it as true.
            protected set
            {
                if (isEditable == value)
                {
                    return;
                }
                isEditable = value;
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        #endregion

        #region event handlers
        private void OnMaxDspSlavesChanged(object sender, EventArgs e)
        {
            if (_maxDspSlaves != null)
            {
                MaximumPathSlavesAllowed = _maxDspSlaves.IntValue;
            }
        }

        private void OnMaxInUseSlavesChanged(object sender, EventArgs e)
        {
            // Copies the control's value as is; the in-use limit is not capped here.
            MaximumInUsePathSlavesAllowed = _maxInUseSlaves.IntValue;
        }

        /// <summary>
        /// Public handler for another IntAssignerControlViewModel's change event. Example: IntValue
        /// 12 with Regularity.Max() 8 sets the formatted-master limit to 8, while IntValue 5 sets
        /// it to 5.
        /// </summary>
        public void MaxAvailableInUsePathsChanged(object sender, EventArgs e)
        {
            IntAssignerControlViewModel maxAvailable = sender as IntAssignerControlViewModel;

            // recast would fail if sender was null or not an IntAssignerControlViewModel

            if (maxAvailable == null)
            {
                // Any other sender, including null, leaves the limit unchanged.
                return;
            }

            int currentlyAllowed = Math.Min(maxAvailable.IntValue, Regularity.Max());
            MaximumFormattedMastersAllowed = currentlyAllowed;
        }

        public event EventHandler AvailableFeedPointsChanged;

        protected virtual void OnAvailableFeedPointsChanged()
        {
            AvailableFeedPointsChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler MaximumPathSlavesAllowedChanged;

        protected virtual void OnMaximumPathSlavesAllowedChanged()
        {
            MaximumPathSlavesAllowedChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Both sets are built in the constructor. Example: restricted set {A} makes only A
        /// available, while an empty restricted set with blacklist {B} makes everything except B
        /// available.
        /// </summary>
        public bool FormatIsAvailableForType(FormatId id)
        {
            if (IsFormattingRestrictedForAllRegulars)
            {
                return RestrictedFormatsCollection.Contains(id);
            }

            return !BlacklistedFormatsCollection.Contains(id);
        }

        /// <summary>
        /// A regular listed in the map uses only its own list and ignores the type-wide
        /// restrictions and blacklist, so regular 2 mapped to [A] allows A even if A is
        /// blacklisted. Unlisted regulars, or a null map, fall back to FormatIsAvailableForType.
        /// </summary>
        public bool FormatIsAvailableForTypeRegular(FormatId id, int regular)
        {
            if (perRegularRestrictions?.ContainsKey(regular) == true)
            {
                return perRegularRestrictions[regular].Contains(id);
            }
            else
            {
                return FormatIsAvailableForType(id);
            }
        }

        private void MakeRestrictedFormatsForType()
        {
            var restricted = new List<FormatId>();
            // Each format name for the type is turned into an id through FormatUtilities.
            foreach (var formatName in GetRestrictedFormatsForPathTypeName(TypeName))
            {
                var formatId = FormatUtilities.GetFormatId(formatName);
                if (formatId == null)
                {
                    throw new InvalidOperationException($"Null format ID in {nameof(MakeRestrictedFormatsForType)}");
                }
                restricted.Add(formatId);
            }

            // The hash set drops duplicate ids.
            RestrictedFormatsCollection = restricted.ToHashSet();
        }

        private void MakeBlacklistedFormatsForType()
        {
            var rejected = new List<FormatId>();
            foreach (var formatName in GetBlacklistedFormatsForPathTypeName(TypeName))
            {
                var formatId = FormatUtilities.GetFormatId(formatName);
                if (formatId == null)
                {
                    throw new InvalidOperationException($"Null format ID in {nameof(MakeBlacklistedFormatsForType)}");
                }
                rejected.Add(formatId);
            }

            // The setter raises no notification, unlike the restricted set's setter.
            BlacklistedFormatsCollection = rejected.ToHashSet();
        }

        /// <summary>
        /// Replaces the whole map by reference before notifying. Passing null clears per-regular
        /// restrictions, because the lookup treats null as having no entry.
        /// </summary>
        protected void SetPerRegularRestrictedFormats(Dictionary<int, FormatId[]> perRegularFormats)
        {
            perRegularRestrictions = perRegularFormats;
            RestrictedFormatsUpdated?.Invoke();
        }

        #endregion

        #region implement ILoadsInAssignerScope

        /// <summary>
        /// Binds the two slave controls into the given scope, named by the regularity's text plus a
        /// suffix, so a regularity whose text is X gives XMaxDspSlaves. Derived types may extend
        /// it.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            _maxDspSlaves.BuildAssignerControl(assignerScope, Regularity + "MaxDspSlaves");
            _maxInUseSlaves.BuildAssignerControl(assignerScope, Regularity + "MaxInUseSlaves");
        }
        #endregion

        public void AddFeedPoint(BusFeedPoint busFeedPoint)
        {
            // The work runs through UpdateUI with false as its second argument; duplicates are
            // skipped, so the event fires once per newly added feed point.
            UpdateUI(() =>
            {
                if (AvailableFeedPoints.Contains(busFeedPoint))
                {
                    return;
                }

                AvailableFeedPoints.Add(busFeedPoint);
                OnAvailableFeedPointsChanged();
            }, false);
        }

        /// <summary>
        /// Type name, then regularity, separated by a space.
        /// </summary>
        public override string ToString()
        {
            return $@"{TypeName} {Regularity}";
        }
    }
}
