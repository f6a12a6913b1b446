/*
 * Builds the detail controls for one input channel, binds them to model parameters by name, and
 * keeps a text describing the record-return source up to date. The constructor creates ten follow
 * switches keyed -1 to 8. It hands them to a multi-switch and subscribes to three kinds of event:
 * each switch's LED change, the record-return validity change and the group-name monitor's change.
 * All three end in UpdateDisplay. LoadInScope binds the controls and must run before they carry
 * model values. It binds named controls, then the follow switches under generated names, then
 * NetIoInput under a prefixed scope, then the remaining scoped children. UpdateDisplay turns the
 * first lit follow switch into RecordReturnSourceString, which raises a property change only when
 * the text differs.
 */
using PRIRORA.DanteStageBoxGUI.ViewModels;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Routing;
using System;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// Holds a collection of LedSwitches and a Potentiometer which when properly assigned, will control the input's gain and connectivity multiplexer.
    /// </summary>
    public sealed class InputDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public InputDetailsViewModel()
        {
            // Capacity is RehearseModeCount + 2 = 10: one slot for FollowGlobal (-1), one for
            // FollowNothing (0) and eight for groups 1 to 8.
            _followRehearsalModeDictionary = new Dictionary<int, LedSwitchAssignerControlViewModel>(RehearseModeCount + 2);

            // Init FollowRehearsalModeDictionary
            // RehearseModeWithFollowGlobalIndex = 'FollowGlobal' rehearse mode = -1.
            // RehearseModeWithoutFollowGlobalIndex = 'FollowNothing' rehearse mode = 0.
            // RehearseModeMatchWithGroupStart = 'FollowGroup1RecordReturn' rehearse mode = 1...
            for (int i = RehearseModeWithFollowGlobalIndex; i <= RehearseModeMatchWithGroupStart + RehearseModeCount - 1; ++i)
            {
                // The loop runs i from -1 to 1 + 8 - 1 = 8, so keys -1, 0, 1 … 8 get one fresh
                // switch each, added in that order.
                FollowRehearsalModeDictionary.Add(i, new LedSwitchAssignerControlViewModel());
            }

            // The list puts FollowNothing (key 0) ahead of FollowGlobal (key -1), then groups 1 to
            // 8, so its order differs from the dictionary key order; this list order is what the
            // multi-switch receives.
            var lineHeaderParameters = new List<LedSwitchAssignerControlViewModel>
                         {
                             FollowRehearsalModeDictionary[RehearseModeWithoutFollowGlobalIndex],
                             FollowRehearsalModeDictionary[RehearseModeWithFollowGlobalIndex]
                         };
            for (int i = RehearseModeMatchWithGroupStart; i <= RehearseModeMatchWithGroupStart + RehearseModeCount - 1; ++i)
            {
                lineHeaderParameters.Add(FollowRehearsalModeDictionary[i]);
            }

            // C# evaluates these assignments left to right, so NetIoInput is set before
            // AnalogueInputControl reads NetIoInput.GainCompensationPoint; moving
            // AnalogueInputControl above NetIoInput would dereference a null property and throw.
            // The readonly fields are assigned here inside the constructor, which the language
            // allows.
            AddChildren(SourceAIn = new LedSwitchAssignerControlViewModel(),
                        SourceBIn = new LedSwitchAssignerControlViewModel(),
                        LinkAB = new LedSwitchAssignerControlViewModel(),
                        SourceAPreTrimSolo = new LedSwitchAssignerControlViewModel(),
                        SourceBPreTrimSolo = new LedSwitchAssignerControlViewModel(),
                        Trim = new SelectableRealAssignerControlData(),
                        TrimSolo = new LedSwitchAssignerControlViewModel(),
                        Polarity = new LedSwitchAssignerControlViewModel(),
                        NetIoInput = new NetIOMicAmpControlsViewModel(),
                        AnalogueInputControl = new AnalogueInputControlSectionViewModel(NetIoInput.GainCompensationPoint),
                        SoloDirectInput = new SoloChannelDirectInputViewModel(),
                        StereoInput = new StereoInputViewModel(),
                        Family = new EnumAssignerControlViewModel<Families>(),
                        _lockToRehearsalInput = new LedSwitchAssignerControlViewModel(),
                        _lockToLiveInput = new LedSwitchAssignerControlViewModel(),
                        _recordReturnMultiSwitch = new MultiSwitchViewModel(lineHeaderParameters),
                        _recordReturnActive = new LedAssignerControlViewModel());

            // Every follow switch, all ten of them, gets the same LED-change handler, so any
            // switch change re-runs UpdateDisplay.
            lineHeaderParameters.ForEach(AssignCommand);
            // A change in record-return output validity re-runs UpdateDisplay, which clears the
            // text when the output is invalid.
            RecordReturnActive.OutputValidityChanged += UpdateDisplayOnValidityChange;
            // Group names feed the displayed text for groups 1 to 8, so a rename must also refresh
            // it.
            RehearseModeGroupNamesMonitor.RehearseModeGroupNameChanged += RehearseModeGroupNamesMonitorOnRehearseModeGroupNameChanged;
            // The text starts as "Follow Local" without scanning the switches; the first real
            // value appears when one of the subscribed events fires.
            RecordReturnSourceString = RehearseModeWithoutFollowGlobalStringTranslation;
        }

        /// <summary>
        /// Performs the assigner bindings of this view model's controls, then loads all scoped children.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each control is bound to a parameter with the same name as its property. The follow
            // switches are not listed here; they are bound one by one below because their
            // parameter names are fixed or generated.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                {
                                                    {SourceAIn, /*VM==Model*/"SourceAIn"},
                                                    {SourceBIn, /*VM==Model*/"SourceBIn"},
                                                    {LinkAB, /*VM==Model*/"LinkAB"},
                                                    {SourceAPreTrimSolo, /*VM==Model*/"SourceAPreTrimSolo"},
                                                    {SourceBPreTrimSolo, /*VM==Model*/"SourceBPreTrimSolo"},
                                                    {Trim, /*VM==Model*/"Trim"},
                                                    {TrimSolo, /*VM==Model*/"TrimSolo"},
                                                    {Polarity, /*VM==Model*/"Polarity"},
                                                    {Family, /*VM==Model*/"Family"},
                                                    {LockToRehearsalInput, /*VM==Model*/"LockToRehearsalInput"},
                                                    {LockToLiveInput, /*VM==Model*/"LockToLiveInput"},
                                                    {RecordReturnActive, /*VM==Model*/"RecordReturnActive"},
                                                });

            // FollowGlobal (key -1) and FollowNothing (key 0) use fixed parameter names rather
            // than the generated group pattern.
            assignerScope.BuildAssignerControl(FollowRehearsalModeDictionary[RehearseModeWithFollowGlobalIndex], RehearseModeWithFollowGlobalParameterName);
            assignerScope.BuildAssignerControl(FollowRehearsalModeDictionary[RehearseModeWithoutFollowGlobalIndex], RehearseModeWithoutFollowGlobalParameterName);
            for (int rehearseModeIndex = RehearseModeMatchWithGroupStart; rehearseModeIndex <= RehearseModeMatchWithGroupStart + RehearseModeCount - 1; ++rehearseModeIndex)
            {
                // The key becomes the group number in the name, e.g. key 3 binds to
                // "FollowGroup3RecordReturn", for keys 1 through 8.
                assignerScope.BuildAssignerControl(FollowRehearsalModeDictionary[rehearseModeIndex], string.Format(RehearseModeMatchString, rehearseModeIndex));
            }

            // NetIoInput's parameters are resolved under the "NetIoInputParams." prefix; the using
            // block disposes the extended scope right after the load.
            using (AssignerScope netIoInputAssignerScope = assignerScope.Extend("NetIoInputParams."))
            {
                netIoInputAssignerScope.Load(NetIoInput);
            }

            // Runs last, after this class's own bindings and the NetIoInput load.
            base.LoadAllScopedChildren(assignerScope);
        }

        public LedSwitchAssignerControlViewModel SourceAIn { 
            get => _sourceAIn; 
            private set => _sourceAIn = value; 
        }

        public LedSwitchAssignerControlViewModel SourceBIn { 
            get => _sourceBIn; 
            private set => _sourceBIn = value; 
        }

        public LedSwitchAssignerControlViewModel LinkAB { 
            get => _linkAB; 
            private set => _linkAB = value; 
        }

        public LedSwitchAssignerControlViewModel SourceAPreTrimSolo { 
            get => _sourceAPreTrimSolo; 
            private set => _sourceAPreTrimSolo = value; 
        }

        public LedSwitchAssignerControlViewModel SourceBPreTrimSolo { 
            get => _sourceBPreTrimSolo; 
            private set => _sourceBPreTrimSolo = value; 
        }

        public SelectableRealAssignerControlData Trim { 
            get => _trim; 
            private set => _trim = value; 
        }

        public LedSwitchAssignerControlViewModel TrimSolo { 
            get => _trimSolo; 
            private set => _trimSolo = value; 
        }

        public LedSwitchAssignerControlViewModel Polarity { 
            get => _polarity; 
            private set => _polarity = value; 
        }

        /// <summary>
        /// Built from NetIoInput's gain compensation point at construction, so it depends on
        /// NetIoInput being created first.
        /// </summary>
        public AnalogueInputControlSectionViewModel AnalogueInputControl { 
            get => _analogueInputControl; 
            private set => _analogueInputControl = value; 
        }

        public SoloChannelDirectInputViewModel SoloDirectInput { 
            get => _soloDirectInput; 
            private set => _soloDirectInput = value; 
        }

        public StereoInputViewModel StereoInput { 
            get => _stereoInput; 
            private set => _stereoInput = value; 
        }

        /// <summary>
        /// Not in the named binding map; LoadInScope loads it through its own prefixed scope.
        /// </summary>
        public NetIOMicAmpControlsViewModel NetIoInput { 
            get => _netIoInput; 
            private set => _netIoInput = value; 
        }

        public EnumAssignerControlViewModel<Families> Family { 
            get => _family; 
            private set => _family = value; 
        }

        public LedSwitchAssignerControlViewModel LockToRehearsalInput 
            => _lockToRehearsalInput;

        public LedSwitchAssignerControlViewModel LockToLiveInput 
            => _lockToLiveInput;

        /// <summary>
        /// Keys -1 to 8: -1 FollowGlobal, 0 FollowNothing, 1 to 8 the group follow switches.
        /// UpdateDisplay reads the lit state from these same instances.
        /// </summary>
        public Dictionary<int, LedSwitchAssignerControlViewModel> FollowRehearsalModeDictionary 
            => _followRehearsalModeDictionary;

        /// <summary>
        /// Wraps the same switch instances held in FollowRehearsalModeDictionary, ordered
        /// FollowNothing, FollowGlobal, then groups 1 to 8.
        /// </summary>
        public MultiSwitchViewModel RecordReturnMultiSwitch 
            => _recordReturnMultiSwitch;

        public LedAssignerControlViewModel RecordReturnActive 
            => _recordReturnActive;

        public string RecordReturnSourceString
        {
            get => _recordReturnSourceString;

            set
            {
                // Skipping equal values stops repeated updates from raising redundant
                // property-change notifications.
                if (value == _recordReturnSourceString) return;
                _recordReturnSourceString = value;
                OnPropertyChanged(nameof(RecordReturnSourceString));
            }
        }

        private void UpdateDisplay()
        {
            // An invalid record-return output blanks the text and skips the switch scan.
            if (RecordReturnActive.OutputValid == OutputValidity.OutputInvalid)
            {
                RecordReturnSourceString = string.Empty;
                return;
            }

            // The start value is -1 - 1 = -2, which equals RehearseModeInitialState and stays only
            // if no switch is lit; it then displays as "N/A".
            int currentSource = RehearseModeWithFollowGlobalIndex - 1;

            // The first entry whose LED is on wins; if several are lit, the one met first in
            // enumeration decides the text.
            foreach (KeyValuePair<int, LedSwitchAssignerControlViewModel> mapping in FollowRehearsalModeDictionary)
            {
                if (mapping.Value.BoolLedState)
                {
                    currentSource = mapping.Key;
                    break;
                }
            }

            // Mapping from chosen key to text: -1 gives "Follow Global", 0 gives "Follow Local", 1
            // to 8 give the group number and name, -2 (nothing lit) gives "N/A", and any other
            // value fails the assertion.
            if (currentSource == RehearseModeWithFollowGlobalIndex)
            {
                RecordReturnSourceString = RehearseModeWithFollowGlobalStringTranslation;
            }
            else if (currentSource == RehearseModeWithoutFollowGlobalIndex)
            {
                RecordReturnSourceString = RehearseModeWithoutFollowGlobalStringTranslation;
            }
            else if ((RehearseModeMatchWithGroupStart <= currentSource) && (currentSource <= RehearseModeMatchWithGroupEnd))
            {
                string currentRehearsalModeGroupName = RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(currentSource);
                // For example, if key 3 is lit and the monitor names group 3 "Band", the text
                // becomes "3 Band".
                RecordReturnSourceString = string.Format(RehearseModeTextFormat, currentSource, currentRehearsalModeGroupName);
            }
            else if (currentSource == RehearseModeInitialState)
            {
                RecordReturnSourceString = LockToLiveInputId;
            }
            else
            {
                // Only reached for a key outside -2 to 8, which the keys added in the constructor
                // do not produce.
                PriroraAssert.Fail(string.Format(RehearseModeErrorTextFormat, currentSource));
            }
        }

        /// <summary>
        /// Used through ForEach in the constructor; it only subscribes and does not read the
        /// current state.
        /// </summary>
        private void AssignCommand(LedSwitchAssignerControlViewModel followLedSwitch)
        {
            followLedSwitch.BoolLedStateChanged += FollowLedSwitchOnBoolLedStateChanged;
        }

        private void FollowLedSwitchOnBoolLedStateChanged(object sender, EventArgs eventArgs)
        {
            // Recomputes the whole text rather than using which switch fired, so the result is the
            // same whatever the sender.
            UpdateDisplay();
        }

        private void UpdateDisplayOnValidityChange(object sender, EventArgs eventArgs)
        {
            UpdateDisplay();
        }

        private void RehearseModeGroupNamesMonitorOnRehearseModeGroupNameChanged(object sender, EventArgs eventArgs)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Derived values: RehearseModeInitialState = -1 - 1 = -2 and RehearseModeMatchWithGroupEnd
        /// = 1 + 8 - 1 = 8; together the keys run -1 to 8, with -2 kept for the nothing-lit case.
        /// </summary>
        private const int RehearseModeWithFollowGlobalIndex = -1;
        private const int RehearseModeWithoutFollowGlobalIndex = 0;
        private const int RehearseModeMatchWithGroupStart = 1;
        private const int RehearseModeInitialState = RehearseModeWithFollowGlobalIndex - 1;
        private const int RehearseModeCount = 8;
        private const int RehearseModeMatchWithGroupEnd = RehearseModeMatchWithGroupStart + RehearseModeCount - 1;

        /// <summary>
        /// Displayed when no follow switch is lit.
        /// </summary>
        private const string LockToLiveInputId = "N/A";
        /// <summary>
        /// Format pattern for the group switch parameter names; {0} is the key from 1 to 8.
        /// </summary>
        private const string RehearseModeMatchString = "FollowGroup{0}RecordReturn";
        private const string RehearseModeWithFollowGlobalParameterName = "FollowGlobal";
        private const string RehearseModeWithoutFollowGlobalParameterName = "FollowNothing";
        private const string RehearseModeWithFollowGlobalStringTranslation = "Follow Global";
        private const string RehearseModeWithoutFollowGlobalStringTranslation = "Follow Local";
        /// <summary>
        /// {0} is the group key and {1} its name from RehearseModeGroupNamesMonitor.
        /// </summary>
        private const string RehearseModeTextFormat = "{0} {1}";
        private const string RehearseModeErrorTextFormat = "Rehearsal group number {0} invalid.";

        private LedSwitchAssignerControlViewModel _sourceAIn;
        private LedSwitchAssignerControlViewModel _sourceBIn;
        private LedSwitchAssignerControlViewModel _linkAB;
        private LedSwitchAssignerControlViewModel _sourceAPreTrimSolo;
        private LedSwitchAssignerControlViewModel _sourceBPreTrimSolo;
        private SelectableRealAssignerControlData _trim;
        private LedSwitchAssignerControlViewModel _trimSolo;
        private LedSwitchAssignerControlViewModel _polarity;
        private AnalogueInputControlSectionViewModel _analogueInputControl;
        private SoloChannelDirectInputViewModel _soloDirectInput;
        private StereoInputViewModel _stereoInput;
        private NetIOMicAmpControlsViewModel _netIoInput;
        private EnumAssignerControlViewModel<Families> _family;

        private readonly LedSwitchAssignerControlViewModel _lockToRehearsalInput;
        private readonly LedSwitchAssignerControlViewModel _lockToLiveInput;
        private readonly Dictionary<int, LedSwitchAssignerControlViewModel> _followRehearsalModeDictionary;
        private readonly MultiSwitchViewModel _recordReturnMultiSwitch;
        private readonly LedAssignerControlViewModel _recordReturnActive;

        /// <summary>
        /// Holds "Follow Local" after construction; it is blank whenever the record-return output
        /// is invalid.
        /// </summary>
        private string _recordReturnSourceString;
    }
}
