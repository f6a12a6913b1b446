/*
 * Auto mix view model with shared gain, attack and release controls and labels, two group switches
 * and twelve bands numbered 1 to 12. LoadInScope binds the shared controls by fixed names, then
 * hands the band array to the scope, where each band binds its own numbered names.
 * UpdateBandMeters refreshes every band's meter array.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UIFramework.Assigner;

    public class TabletAutoMixViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const int s_bandStartNum = 1;
        private int m_numberOfTabletBands;


        public TabletAutoMixViewModel()
        {
            // Fixed band count, read once by BuildBands in the constructor.
            m_numberOfTabletBands = 12;
            // Properties are assigned inside the call, so each child and its property are the same
            // instance.
            AddChildren(
                Gain = new SelectableRealAssignerControlData(),
                GainLabel = new LabelDisplayViewModel()
                    ,
                Page1 = new LedSwitchAssignerControlViewModel(),
                Page2 = new LedSwitchAssignerControlViewModel()
                    ,
                Attack = new SelectableRealAssignerControlData(),
                AttackLabel = new LabelDisplayViewModel(),
                Release = new SelectableRealAssignerControlData(),
                ReleaseLabel = new LabelDisplayViewModel()
                );
            // Bands are added as children after the shared controls.
            AddChildren(
                Bands = TabletAutoMixViewModel.BuildBands(m_numberOfTabletBands));

        }

        public TabletAutoMixBandVm[] Bands { get; private set; }

        public SelectableRealAssignerControlData Gain { get; private set; }
        public LabelDisplayViewModel GainLabel { get; private set; }

        public SelectableRealAssignerControlData Attack { get; private set; }
        public LabelDisplayViewModel AttackLabel { get; private set; }
        public SelectableRealAssignerControlData Release { get; private set; }
        public LabelDisplayViewModel ReleaseLabel { get; private set; }

        public LedSwitchAssignerControlViewModel Page1 { get; private set; }
        public LedSwitchAssignerControlViewModel Page2 { get; private set; }

        private static TabletAutoMixBandVm[] BuildBands(int count)
        {
            // Range(1, count) yields 1..count, so a count of 12 gives bands 1 to 12, and a count
            // of 0 gives an empty array.
            return Enumerable.Range(s_bandStartNum, count)
                .Select(bandNumber => new TabletAutoMixBandVm(bandNumber)).ToArray();
        }

        /// <summary>
        /// Overridable; Page1 and Page2 bind to the scope names Group1 and Group2, and the bands
        /// are loaded only after the shared controls.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Gain, "Gain"},
                {GainLabel, "GainDisplay"},
                {Page1, "Group1"},
                {Page2, "Group2"},
                {Attack, "Attack"},
                {AttackLabel, "AttackDisplay"},
                {Release, "Release"},
                {ReleaseLabel, "ReleaseDisplay"}

            });
            assignerScope.Load(Bands);
        }

        /// <summary>
        /// Calls each band's UpdateBandMeterValue in array order, which raises one BandMeterValue
        /// change per band.
        /// </summary>
        public void UpdateBandMeters()
        {
            foreach (var tabletAutoMixBandVm in Bands)
            {
                tabletAutoMixBandVm.UpdateBandMeterValue();
            }
        }
           
    }
}
