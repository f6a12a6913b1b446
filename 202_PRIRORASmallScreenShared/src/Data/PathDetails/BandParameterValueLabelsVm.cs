/*
 * Holds the display labels and filter-type LED switches for a four-band EQ with high-pass and
 * low-pass filters. The constructor creates fixed-size collections. LoadInScope binds each item to
 * an assigner control by name, and the click handler steps a band's filter type through that
 * band's three switches. FilterSwitch positions are shared by LoadInScope and
 * SendFilterButtonPressFor: each band owns three consecutive slots starting at its zero-based band
 * index times three, followed by three HPF slots and three LPF slots.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class BandParameterValueLabelsVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int NumBands = 4;
        public const int NumFilterTypesPerBand = 3;
        /// <summary>
        /// Four bands of three switches, plus three HPF and three LPF slope switches: 4 * 3 + 4 + 2
        /// = 18, which matches indices 0 to 17 bound in LoadInScope.
        /// </summary>
        public const int TotalFilters = NumBands * NumFilterTypesPerBand + 4 + 2;

        public BandParameterValueLabelsVm()
        {
            AddChildren(BandFrequency = Enumerable.Range(1, NumBands).Select(i => new LabelDisplayViewModel()).BuildReadOnlyObservableCollection());
            BandGain = Enumerable.Range(1, NumBands).Select(i => new LabelDisplayViewModel()).BuildReadOnlyObservableCollection();
            BandQ = Enumerable.Range(1, NumBands).Select(i => new LabelDisplayViewModel()).BuildReadOnlyObservableCollection();
            // One switch per filter type; which name each slot gets is fixed by the mapping in
            // LoadInScope, not here.
            FilterSwitch = Enumerable.Range(1, TotalFilters).Select(i => new LedSwitchAssignerControlViewModel()).BuildReadOnlyObservableCollection();
            HpfFrequency = new LabelDisplayViewModel();
            LpfFrequency = new LabelDisplayViewModel();
        }

        public ReadOnlyObservableCollection<LabelDisplayViewModel> BandFrequency { get; private set; }
        public ReadOnlyObservableCollection<LabelDisplayViewModel> BandGain { get; private set; }
        public ReadOnlyObservableCollection<LabelDisplayViewModel> BandQ { get; private set; }
        public LabelDisplayViewModel HpfFrequency { get; private set; }
        public LabelDisplayViewModel LpfFrequency { get; private set; }
        public ReadOnlyObservableCollection<LedSwitchAssignerControlViewModel> FilterSwitch { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Load the out put filter graph labels
            for (int i = 0; i < NumBands; i++)
            {
                // Each band gets its own scope with a 1-based Index (i = 0 gives Index 1) and the
                // "Labels." prefix, so the same three names resolve to a different band on each
                // pass.
                AssignerScope childScope = new AssignerScope(assignerScope) {Index = i + 1}.Extend("Labels.");
                childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {BandFrequency[i], "Frequency"},
                    {BandGain[i], "Gain"},
                    {BandQ[i], "Q"},
                });
            }

            // The HPF and LPF frequency labels are not per band, so both share one unindexed
            // "Labels." scope.
            new AssignerScope(assignerScope).Extend("Labels.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {HpfFrequency, "HPFFrequency"},
                {LpfFrequency, "LPFFrequency"},
            });

            // Switches are bound in the unextended scope. Bands 1 and 4 offer shelving where bands
            // 2 and 3 offer notch, but every band still takes exactly three slots.
            new AssignerScope(assignerScope).BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
            {
                // Band  1
                {FilterSwitch[0], "B1Shelv"},
                {FilterSwitch[1], "B1Const"},
                {FilterSwitch[2], "B1Legacy"},

                // Band  2
                {FilterSwitch[3], "B2Const"},
                {FilterSwitch[4], "B2Legacy"},
                {FilterSwitch[5], "B2Notch"},

                // Band  3
                {FilterSwitch[6], "B3Const"},
                {FilterSwitch[7], "B3Legacy"},
                {FilterSwitch[8], "B3Notch"},

                // Band  4
                {FilterSwitch[9], "B4Shelv"},
                {FilterSwitch[10], "B4Const"},
                {FilterSwitch[11], "B4Legacy"},

                // HPF Filters
                {FilterSwitch[12], "Hpf12dB"},
                {FilterSwitch[13], "Hpf18dB"},
                {FilterSwitch[14], "Hpf24dB"},

                // LPF Filters
                {FilterSwitch[15], "Lpf12dB"},
                {FilterSwitch[16], "Lpf18dB"},
                {FilterSwitch[17], "Lpf24dB"}
            });
        }

        /// <summary>
        /// Maps the clicked button to the first FilterSwitch slot of its band, (band number - 1) *
        /// 3, then steps that band's filter type.
        /// </summary>
        public void SendFilterButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as PriroraButton;
            // A sender name not matched below leaves this at 0, so the press goes to band 1's
            // group.
            int controlNumber = 0;

            if (button == null)
            {
                // Senders that are not PriroraButton instances are ignored.
                return;
            }

            switch (button.Name)
            {
                case "B1Filterbutton":
                    controlNumber = 0;
                    break;
                case "B2FilterButton":
                    controlNumber = 3;
                    break;
                case "B3FilterButton":
                    controlNumber = 6;
                    break;
                case "B4FilterButton":
                    controlNumber = 9;
                    break;
            }

            SendFilterButtonPressFor(controlNumber);
        }

        /// <summary>
        /// This method decides which button needs to be pressed to achieve the desired state.
        /// </summary>
        /// <param name="controlNumber">control number of the first filter of the band</param>
        public void SendFilterButtonPressFor(int controlNumber)
        {
            // Check if filter 1 is selected and send a push to filter 2
            if (FilterSwitch[controlNumber].BoolLedState)
            {
                // Presses cycle through the first, second and third switches and then back to the
                // first; a lit third switch falls through to the else branch. For band 2
                // (controlNumber 3) with B2Const lit, this presses slot 4, B2Legacy.
                FilterSwitch[controlNumber + 1].SendPress();
            }

            // Check if filter 2 is selected and send a push to filter 3
            else if (FilterSwitch[controlNumber + 1].BoolLedState)
            {
                // controlNumber + 2 must stay below 18, so controlNumber can be at most 15.
                FilterSwitch[(controlNumber) + 2].SendPress();
            }

            // Otherwise reset the group to filter 1.
            else
            {
                // Also reached when no switch in the group reports a lit LED.
                FilterSwitch[controlNumber].SendPress();
            }
        }
    }
}
