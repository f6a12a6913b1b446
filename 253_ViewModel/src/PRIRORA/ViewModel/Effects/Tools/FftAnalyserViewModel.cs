/*
 * Presents an FFT analyser panel as a container of assigner-backed controls and, optionally, two
 * text labels. The constructor creates the child view models and registers them with AddChildren.
 * LoadInScope must then be called with an AssignerScope to bind each child under a fixed name. It
 * also creates two EventAssignerControl instances whose DisplayChanged events feed the slot
 * frequency and slot label lists. Those lists stay null until the first matching event arrives,
 * and each update replaces the whole list and raises a property change for it.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Effects.Tools
{
    public class FftAnalyserViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Created lazily on the first LoadInScope call and kept afterwards; its DisplayChanged
        /// event is the only source of SlotFreqs.
        /// </summary>
        private EventAssignerControl slotFreqsControl;
        private EventAssignerControl slotFreqLabelsControl;
        /// <summary>
        /// Fixed at construction; it decides both whether the two label view models exist and
        /// whether LoadInScope binds them, so the two stay in step.
        /// </summary>
        private readonly bool makeLabels;

        private SelectableRealAssignerControlData offset;
        private ValueDisplayStringViewModel offsetLabel;
        private LedSwitchAssignerControlViewModel speedSlow;
        private LedSwitchAssignerControlViewModel speedFast;
        private MeterGraphViewModel graph;
        private LedSwitchAssignerControlViewModel showMax;
        private LedSwitchAssignerControlViewModel showUser;
        private RealAssignerControlViewModel userFreq;
        private RealAsIntAssignerControlViewModel userSlotIndex;
        private ValueDisplayStringViewModel userFreqLabel;
        private LedSwitchAssignerControlViewModel difference;
        /// <summary>
        /// Null until the first DoubleListValueEventArgs arrives, and replaced wholesale rather
        /// than edited in place.
        /// </summary>
        private List<double> slotFreqs;
        private List<string> slotFreqLabels;

        /// <summary>
        /// Default: no label view models, so OffsetLabel and UserFreqLabel remain null.
        /// </summary>
        public FftAnalyserViewModel() : this(makeLabelViewModels: false) { }
        public FftAnalyserViewModel(bool makeLabelViewModels, bool valueAndUnitsTextStyledTogether = true)
        {
            makeLabels = makeLabelViewModels;
            bool includeUnits = valueAndUnitsTextStyledTogether;

            AddChildren(new UIFramework.ViewModel[]
                                {
                                    Offset = new SelectableRealAssignerControlData(),
                                    SpeedSlow = new LedSwitchAssignerControlViewModel(),
                                    SpeedFast = new LedSwitchAssignerControlViewModel(),
                                    Graph = new MeterGraphViewModel(),
                                    ShowMax = new LedSwitchAssignerControlViewModel(),
                                    ShowUser = new LedSwitchAssignerControlViewModel(),
                                    UserFreq = new RealAssignerControlViewModel(),
                                    UserSlotIndex = new RealAsIntAssignerControlViewModel(),
                                    Difference = new LedSwitchAssignerControlViewModel()
                                });
            // Without labels, OffsetLabel and UserFreqLabel stay null; LoadInScope checks the same
            // flag before it uses them.
            if (makeLabels)
            {
                AddChildren(new UIFramework.ViewModel[]
                                {
                                    OffsetLabel = new ValueDisplayStringViewModel(),
                                    UserFreqLabel =new ValueDisplayStringViewModel()
                                });
                // The same flag goes to both labels, so they always share one setting for whether
                // the incoming text carries its units.
                OffsetLabel.InputTextIncludesUnits = includeUnits;
                UserFreqLabel.InputTextIncludesUnits = includeUnits;
            }
        }

        public EffectsRackType EffectType { get { return EffectsRackType.FFTAnalyser; } }
        public string FftImage { get { return "Tools\\FftAnalyser\\Fppo-visual-57.png"; } }


        public SelectableRealAssignerControlData Offset { get { return offset; } private set { offset = value; } }
        public ValueDisplayStringViewModel OffsetLabel { get { return offsetLabel; } private set { offsetLabel = value; } }
        public LedSwitchAssignerControlViewModel SpeedSlow { get { return speedSlow; } private set { speedSlow = value; } }
        public LedSwitchAssignerControlViewModel SpeedFast { get { return speedFast; } private set { speedFast = value; } }
        public MeterGraphViewModel Graph { get { return graph; } private set { graph = value; } }
        public LedSwitchAssignerControlViewModel ShowMax { get { return showMax; } private set { showMax = value; } }
        public LedSwitchAssignerControlViewModel ShowUser { get { return showUser; } private set { showUser = value; } }
        public RealAssignerControlViewModel UserFreq { get { return userFreq; } private set { userFreq = value; } }
        public RealAsIntAssignerControlViewModel UserSlotIndex { get { return userSlotIndex; } private set { userSlotIndex = value; } }
        public ValueDisplayStringViewModel UserFreqLabel { get { return userFreqLabel; } private set { userFreqLabel = value; } }
        public LedSwitchAssignerControlViewModel Difference { get { return difference; } private set { difference = value; } }

        public List<double> SlotFreqs { get { return slotFreqs; } private set { slotFreqs = value; } }
        public List<string> SlotFreqLabels { get { return slotFreqLabels; } private set { slotFreqLabels = value; } }


        public void LoadInScope(AssignerScope assignerScope)
        {
            // The strings are the names each child is bound under and are written out rather than
            // taken from the property names, so renaming a property leaves its binding name
            // unchanged.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                             {
                                                                {Offset, "Offset"},
                                                                {SpeedSlow, "SpeedSlow"},
                                                                {SpeedFast, "SpeedFast"},
                                                                {Graph, "Graph"},
                                                                {ShowMax, "ShowMax"},
                                                                {ShowUser, "ShowUser"},
                                                                {UserFreq, "UserFreq"},
                                                                {UserSlotIndex, "UserSlotIndex"},
                                                                {Difference, "Difference"},
                                                             });
            // Guarded because an absent label would otherwise become a null dictionary key, and
            // Dictionary throws ArgumentNullException on a null key.
            if (makeLabels)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                                 {
                                                                    {OffsetLabel, "OffsetLabel"},
                                                                    {UserFreqLabel, "UserFreqLabel"}
                                                                 });
            }

            // The null checks make a repeat call keep the existing controls, so their names come
            // from the first scope's NamePrefix and each handler is subscribed only once. Example:
            // a first scope with prefix "A." gives "A.SlotFreqs", and a later call with prefix
            // "B." still leaves the "A.SlotFreqs" control in place.
            if (slotFreqsControl == null)
            {
                slotFreqsControl = new EventAssignerControl(
                    assignerScope.NamePrefix + "SlotFreqs", assignerScope.Regularity, assignerScope.Regular, assignerScope.Index);
                slotFreqsControl.DisplayChanged += OnSlotFreqsControlDisplayChanged;
            }
            if (slotFreqLabelsControl == null)
            {
                slotFreqLabelsControl = new EventAssignerControl(
                    assignerScope.NamePrefix + "SlotFreqLabels", assignerScope.Regularity, assignerScope.Regular, assignerScope.Index);
                slotFreqLabelsControl.DisplayChanged += OnSlotFreqLabelsChanged;
            }
        }

        /// <summary>
        /// Ignores any event args that are not DoubleListValueEventArgs, keeping the previous list.
        /// The values are copied into a new list, so later changes to the source collection do not
        /// reach SlotFreqs, and a null DoubleListValue makes the List constructor throw. Being
        /// virtual, a subclass may replace this handling.
        /// </summary>
        protected virtual void OnSlotFreqsControlDisplayChanged(object sender, ValueEventArgs e)
        {
            var valArgs = e as DoubleListValueEventArgs;
            if (valArgs == null) { return; }
            SlotFreqs = new List<double>(valArgs.DoubleListValue);
            // The property name is passed as a string and must be changed together with the
            // property.
            OnPropertyChanged("SlotFreqs");
        }

        /// <summary>
        /// Same pattern as the frequency handler, for StringListValueEventArgs, but private and so
        /// not overridable.
        /// </summary>
        private void OnSlotFreqLabelsChanged(object sender, ValueEventArgs e)
        {
            var valArgs = e as StringListValueEventArgs;
            if (valArgs == null) { return; }
            SlotFreqLabels = new List<string>(valArgs.StringListValue);
            OnPropertyChanged("SlotFreqLabels");
        }
    }
}
