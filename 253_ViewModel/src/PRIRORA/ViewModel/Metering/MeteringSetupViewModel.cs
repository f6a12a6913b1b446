/*
 * Holds the metering setup: four value settings, two meter-scale switches and one
 * MeterSourceSelectionViewModel per path category. The constructor creates them all from the
 * static tables keyed by PathCategory, so each table needs an entry for every category it is asked
 * about. LoadInScope runs after construction and binds the controls by name. The scale switches
 * and value settings bind in the scope it is given. Each category's source selection binds in a
 * scope extended with that category's scope name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Metering
{
    public sealed class MeteringSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public enum PathCategory
        {
            Input,
            Aux,
            Bus,
            SoloChan,
            Talkback
        }

        /// <summary>
        /// The four sources that every category except Talkback offers; any source outside this
        /// mask never gets a switch.
        /// </summary>
        public const MeterSources ValidMeterSources = MeterSources.Input | MeterSources.PostTrim | MeterSources.PreFader | MeterSources.PostProcessing;
        /// <summary>
        /// Same as ValidMeterSources without Input, so the Talkback selection gets three switches
        /// instead of four.
        /// </summary>
        public const MeterSources TalkbackMeterSources = MeterSources.PostTrim | MeterSources.PreFader | MeterSources.PostProcessing;

        /// <summary>
        /// Passed to each selection as its name, so Bus shows as "Stem/Master Meters".
        /// </summary>
        private static readonly Dictionary<PathCategory, string> s_displayNames = new Dictionary<PathCategory, string>
        {
            {PathCategory.Input, "Input"},
            {PathCategory.Aux, "Aux"},
            {PathCategory.Bus, "Stem/Master"},
            {PathCategory.SoloChan, "Solo Channel"},
            {PathCategory.Talkback, "Talkback"}
        };
        /// <summary>
        /// Used to extend the assigner scope per category. Every selection builds controls with the
        /// same "MeterSource..." names, so only this prefix tells them apart. Input maps to "Chan",
        /// not "Input".
        /// </summary>
        private static readonly Dictionary<PathCategory, string> s_scopeNames = new Dictionary<PathCategory, string>
        {
            {PathCategory.Input, "Chan"},
            {PathCategory.Aux, "Aux"},
            {PathCategory.Bus, "Bus"},
            {PathCategory.SoloChan, "SoloChan"},
            {PathCategory.Talkback, "Talkback"}
        };

        // The sources to include in each header
        private static readonly Dictionary<PathCategory, MeterSources> s_meterSources = new Dictionary<PathCategory, MeterSources>
        {
            // Standard
            {PathCategory.Input, ValidMeterSources},
            {PathCategory.Aux, ValidMeterSources},
            {PathCategory.Bus, ValidMeterSources},
            {PathCategory.SoloChan, ValidMeterSources},

            // Talkback
            {PathCategory.Talkback, TalkbackMeterSources},
        };

        public MeteringSetupViewModel()
        {
            // Each category's source mask is handed to its selection, which keeps only the sources
            // set in that mask.
            _selections = s_meterSources.ToDictionary(entry => entry.Key, entry => new MeterSourceSelectionViewModel(s_displayNames[entry.Key], entry.Value));

            AddChildren(
                PeakHoldDurationSeconds = new DisplayStringAndRealValueViewModel(),
                OverloadDurationSeconds = new DisplayStringAndRealValueViewModel(),
                AttackRatio = new DisplayStringAndRealValueViewModel(),
                ReleaseRatio = new DisplayStringAndRealValueViewModel(),
                _minus42MeterScale = new LedSwitchAssignerControlViewModel(),
                _minus60MeterScale = new LedSwitchAssignerControlViewModel()
            );

            // Selections are added as children after the settings and scale switches, wrapped
            // read-only so callers cannot change the set of categories.
            AddChildren(Selections = new ReadOnlyObservableCollection<MeterSourceSelectionViewModel>(new ObservableCollection<MeterSourceSelectionViewModel>(_selections.Values)));
        }

        public DisplayStringAndRealValueViewModel PeakHoldDurationSeconds {get; private set;}
        public DisplayStringAndRealValueViewModel OverloadDurationSeconds {get; private set;}
        public DisplayStringAndRealValueViewModel AttackRatio {get; private set;}
        public DisplayStringAndRealValueViewModel ReleaseRatio {get; private set;}
        public ReadOnlyObservableCollection<MeterSourceSelectionViewModel> Selections {get; private set;}
        public LedSwitchAssignerControlViewModel Minus42MeterScale { get { return _minus42MeterScale; } }
        public LedSwitchAssignerControlViewModel Minus60MeterScale { get { return _minus60MeterScale; } }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each switch is paired with the control name it binds to in the given scope.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Minus42MeterScale, "Minus42MeterScale"},
                {Minus60MeterScale, "Minus60MeterScale"}
            });

            // Each value setting gets two names, one for its value control and one for its text
            // control.
            PeakHoldDurationSeconds.LoadInScope(assignerScope, "PeakHoldDuration", "PeakHoldDurationText");
            OverloadDurationSeconds.LoadInScope(assignerScope, "OverloadDuration", "OverloadDurationText");
            AttackRatio.LoadInScope(assignerScope, "AttackRatio", "AttackRatioText");
            ReleaseRatio.LoadInScope(assignerScope, "ReleaseRatio", "ReleaseRatioText");

            foreach (var selection in _selections)
            {
                var name = s_scopeNames[selection.Key];
                // Talkback, for example, loads its switches in assignerScope.Extend("Talkback"),
                // so its PreFader switch binds as "MeterSourcePreFaderCtrl" in that narrower
                // scope.
                selection.Value.LoadInScope(assignerScope.Extend(name));
            }
        }

        private readonly Dictionary<PathCategory, MeterSourceSelectionViewModel> _selections;

        private readonly LedSwitchAssignerControlViewModel _minus42MeterScale;
        private readonly LedSwitchAssignerControlViewModel _minus60MeterScale;
    }
}
