/*
 * Builds one LED switch per meter source that is set in the given flags, and later binds each
 * switch to an assigner control. The constructor maps every enum value except None to a switch, or
 * to null when the source is not in the flags, and exposes only the non-null switches as children
 * and through Options. LoadInScope must run after construction; it names each switch "MeterSource"
 * plus a suffix looked up by source, in the scope it is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Metering
{
    public sealed class MeterSourceSelectionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public MeterSourceSelectionViewModel(string name, MeterSources meterSources)
        {
            // The display name gets a suffix, so "Talkback" becomes "Talkback Meters".
            Name = name + " Meters";

            // Keeps null entries for sources that are not in the flags, so later code must filter
            // them out.
            _options = ValidMeterSources.ToDictionary(source =>  source, CreateOption);
            AddChildren(Options = new ReadOnlyObservableCollection<LedSwitchAssignerControlViewModel>(new ObservableCollection<LedSwitchAssignerControlViewModel>(_options.Values.WhereNotNull())));

            LedSwitchAssignerControlViewModel CreateOption(MeterSources source)
            {
                if (!meterSources.HasFlag(source)) return null;

                return new LedSwitchAssignerControlViewModel();
            }
        }

        public string Name { get; private set; }
        public ReadOnlyObservableCollection<LedSwitchAssignerControlViewModel> Options { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Add the meter sources

            foreach (var control in _options.Where(option => option.Value != null))
            {
                // Every source set in the flags needs an entry in s_controlNameSuffixes, or this
                // indexer throws KeyNotFoundException; for PostTrim the name is
                // "MeterSourcePostTrimCtrl".
                control.Value.BuildAssignerControl(assignerScope, "MeterSource" + s_controlNameSuffixes[control.Key]);
            }
        }

        private static readonly Dictionary<MeterSources, string> s_controlNameSuffixes = new Dictionary<MeterSources, string>()
        {
            {MeterSources.Input, "InputCtrl"},
            {MeterSources.PostTrim, "PostTrimCtrl"},
            {MeterSources.PreFader, "PreFaderCtrl"},
            {MeterSources.PostProcessing, "PostProcCtrl"}
        };

        private static IEnumerable<MeterSources> ValidMeterSources => Enum.GetValues(typeof (MeterSources)).Cast<MeterSources>().Where(source => source != MeterSources.None);
        private readonly Dictionary<MeterSources, LedSwitchAssignerControlViewModel> _options;
    }
}
