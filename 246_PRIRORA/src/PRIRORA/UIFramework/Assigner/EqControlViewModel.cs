/*
 * Builds the view model behind an equalizer panel from knobs, LED switches, labels, filter bands,
 * EQ bands, a transfer-function display and an FFT overlay. The constructor creates each child,
 * registers it with AddChildren, and sizes the band list from the effects rack type. LoadInScope
 * then binds most children to assigner controls by name, and loads the filter bands, band
 * collections and display through scopes extended with their own keys. The constructor's
 * properties are the keys used in LoadInScope, so it must have run before LoadInScope is called.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UI;
using PRIRORA.Utils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UI.FFTOverlay;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The class meets ILoadsInAssignerScope through LoadInScope. All child properties have private
    /// setters, so they are fixed once the constructor finishes.
    /// </summary>
    public class EqControlViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// With this default, GetNumBands falls to its non-ParametricEQ branch, so a parameterless
        /// construction gets 6 bands.
        /// </summary>
        private const EffectsRackType DefaultEffectsRackType = EffectsRackType.Parametric6EQ;
        /// <summary>
        /// Together with MaxFreq, this sets the frequency bounds handed as the first two arguments
        /// to MultiEQGraphCalc.
        /// </summary>
        private const double MinFreq = 17d;
        private const double MaxFreq = 23000d;

        public EqControlViewModel(EffectsRackType effectsRackType = DefaultEffectsRackType)
        {
            EffectType = effectsRackType;
            // NumBands is read only here to size Bands and TransferFunction, so setting it later
            // through its public setter resizes neither.
            NumBands = GetNumBands(effectsRackType);
            EqGraphCalc = new MultiEQGraphCalc(MinFreq, MaxFreq, 500, 7, true, false, 180d);

            // Each child is assigned to its property inside the array initializer, in order.
            // FilterButtonMultiSwitch must stay last so that FilterButtonSwitch1 to 3 are already
            // set when its list is built; moved earlier, that list would hold nulls.
            AddChildren(new ViewModel[]
            {
                EQInLed = new LedSwitchAssignerControlViewModel(),
                FilterInLed = new LedSwitchAssignerControlViewModel(),
                TransferFunction = new EQDisplayViewModel(200, NumBands),
                EqFreqLabel = new LabelDisplayViewModel(),
                EqGainLabel = new LabelDisplayViewModel(),
                EqQLabel = new LabelDisplayViewModel(),
                HighPass = new FilterBandVm(),
                LowPass = new FilterBandVm(),
                FreqKnob = new RealAssignerControlViewModel(),
                GainKnob = new RealAssignerControlViewModel(),
                QKnob = new RealAssignerControlViewModel(),
                SelectFreq = new LedSwitchAssignerControlViewModel(),
                SelectGain = new LedSwitchAssignerControlViewModel(),
                SelectQ = new LedSwitchAssignerControlViewModel(),
                FilterButtonLabel = new LabelDisplayViewModel(),
                HPF6dBs = new LedSwitchAssignerControlViewModel(),
                HPF12dBs = new LedSwitchAssignerControlViewModel(),
                LPF6dBs = new LedSwitchAssignerControlViewModel(),
                LPF12dBs = new LedSwitchAssignerControlViewModel(),
                Page1 = new LedSwitchAssignerControlViewModel(),
                Page2 = new LedSwitchAssignerControlViewModel(),
                B1ThumbSelected = new LedSwitchAssignerControlViewModel(),
                B2ThumbSelected = new LedSwitchAssignerControlViewModel(),
                B3ThumbSelected = new LedSwitchAssignerControlViewModel(),
                B4ThumbSelected = new LedSwitchAssignerControlViewModel(),
                FilterButtonSwitch1 = new LedSwitchAssignerControlViewModel(),
                FilterButtonSwitch2 = new LedSwitchAssignerControlViewModel(),
                FilterButtonSwitch3 = new LedSwitchAssignerControlViewModel(),
                FftOverlayVm = new FftOverlayViewModel(),
                FilterButtonMultiSwitch = new MultiSwitchViewModel(new List<LedSwitchAssignerControlViewModel>
                {
                    FilterButtonSwitch1,
                    FilterButtonSwitch2,
                    FilterButtonSwitch3,
                }),
            });

            // PagedBands always holds four bands with indexes 1 to 4, whatever the rack type.
            AddChildren(PagedBands = Enumerable.Range(1, 4).Select(index => new EQBandVm(index)).BuildReadOnlyObservableCollection());
            // Bands holds NumBands minus two entries: 6 bands give indexes 1 to 4, and
            // ParametricEQ's 10 bands give indexes 1 to 8.
            AddChildren(Bands = Enumerable.Range(1, NumBands - 2).Select(index => new EQBandVm(index)).BuildReadOnlyObservableCollection());
        }

        public RealAssignerControlViewModel FreqKnob { get; private set; }
        public RealAssignerControlViewModel GainKnob { get; private set; }
        public RealAssignerControlViewModel QKnob { get; private set; }

        public LedSwitchAssignerControlViewModel SelectFreq { get; private set; }
        public LedSwitchAssignerControlViewModel SelectGain { get; private set; }
        public LedSwitchAssignerControlViewModel SelectQ { get; private set; }

        public LabelDisplayViewModel FilterButtonLabel { get; private set; }
        public LedSwitchAssignerControlViewModel FilterButtonSwitch1 { get; private set; }
        public LedSwitchAssignerControlViewModel FilterButtonSwitch2 { get; private set; }
        public LedSwitchAssignerControlViewModel FilterButtonSwitch3 { get; private set; }
        public MultiSwitchViewModel FilterButtonMultiSwitch { get; private set; }

        public FftOverlayViewModel FftOverlayVm { get; private set; }

        public LedSwitchAssignerControlViewModel HPF6dBs { get; private set; }
        public LedSwitchAssignerControlViewModel HPF12dBs { get; private set; }
        public LedSwitchAssignerControlViewModel LPF6dBs { get; private set; }
        public LedSwitchAssignerControlViewModel LPF12dBs { get; private set; }

        public LedSwitchAssignerControlViewModel Page1 { get; private set; }
        public LedSwitchAssignerControlViewModel Page2 { get; private set; }

        public LedSwitchAssignerControlViewModel B1ThumbSelected { get; private set; }
        public LedSwitchAssignerControlViewModel B2ThumbSelected { get; private set; }
        public LedSwitchAssignerControlViewModel B3ThumbSelected { get; private set; }
        public LedSwitchAssignerControlViewModel B4ThumbSelected { get; private set; }

        public MultiEQGraphCalc EqGraphCalc { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one has a public setter, but changing it does not
        /// rebuild any collection built in the constructor.
        /// </summary>
        public int NumBands { get; set; }

        public LedSwitchAssignerControlViewModel EQInLed { get; private set; }
        public LedSwitchAssignerControlViewModel FilterInLed { get; private set; }

        public ReadOnlyObservableCollection<EQBandVm> PagedBands { get; private set; }
        public ReadOnlyObservableCollection<EQBandVm> Bands { get; private set; }

        public FilterBandVm HighPass { get; private set; }
        public FilterBandVm LowPass { get; private set; }

        public EQDisplayViewModel TransferFunction { get; private set; }

        public LabelDisplayViewModel EqFreqLabel { get; private set; }
        public LabelDisplayViewModel EqGainLabel { get; private set; }
        public LabelDisplayViewModel EqQLabel { get; private set; }

        public EffectsRackType EffectType { get; private set; }

        private static int GetNumBands(EffectsRackType effectsRackType)
        {
            // Only ParametricEQ maps to 10. Every other rack type, Parametric6EQ included, maps to
            // 6.
            return effectsRackType == EffectsRackType.ParametricEQ ? 10 : 6;
        }
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Keys are the child instances, so each must be non-null and distinct, or the
            // Dictionary initializer throws. Several names differ from the property names, such as
            // HPF6dBs under "HP6db" and Page1 under "SelectPage1", so renaming a property does not
            // change its binding.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
        {
            {EQInLed,               "EQInLed"},
            {FilterInLed,           "FilterInLed"},

            {EqFreqLabel,           "EQFreqLabel"},
            {EqGainLabel,           "EQGainLabel"},
            {EqQLabel,              "EQQLabel"},

            {SelectFreq,            "SelectFreq"},
            {SelectGain,            "SelectGain"},
            {SelectQ,               "SelectQ"},

            {FreqKnob,              "FreqKnob"},
            {GainKnob,              "GainKnob"},
            {QKnob,                 "QKnob"},

            {FilterButtonLabel,     "FilterButtonLabel"},
            {FilterButtonSwitch1,   "FilterButtonSwitch1"},
            {FilterButtonSwitch2,   "FilterButtonSwitch2"},
            {FilterButtonSwitch3,   "FilterButtonSwitch3"},

            {B1ThumbSelected,       "B1ThumbSelected"},
            {B2ThumbSelected,       "B2ThumbSelected"},
            {B3ThumbSelected,       "B3ThumbSelected"},
            {B4ThumbSelected,       "B4ThumbSelected"},

            {HPF6dBs,               "HP6db"},
            {HPF12dBs,              "HP12db"},
            {LPF6dBs,               "LP6db"},
            {LPF12dBs,              "LP12db"},

            {Page1,                 "SelectPage1"},
            {Page2,                 "SelectPage2"},
        });

            // The high-pass and low-pass FilterBandVm instances go through their own extended
            // scopes rather than the dictionary above.
            assignerScope.Extend("HPF").Load(HighPass);
            assignerScope.Extend("LPF").Load(LowPass);

            // Both collections hold EQBandVm objects with overlapping indexes 1 to 4, and they are
            // loaded under the separate keys "Paged" and "Band".
            assignerScope.Extend("Paged").Load(PagedBands);
            assignerScope.Extend("Band").Load(Bands);
            assignerScope.Extend("Display").Load(TransferFunction);
            // The overlay is handed the scope unextended and loads its own controls.
            FftOverlayVm.LoadInScope(assignerScope);
        }
    }
}
