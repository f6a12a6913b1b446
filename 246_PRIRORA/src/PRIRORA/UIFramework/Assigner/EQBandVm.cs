using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// One band of the parametric EQ. Its select and in switches carry the band's number in their
    /// names ("BandSelect1", "BandIn1"); its frequency, gain and Q controls and their displays share
    /// one name for every band ("BandFrequency", "BandFreqDisplay", ...) and are told apart by the
    /// band's number as the controls' index.
    /// </summary>
    public class EQBandVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public EQBandVm(int index)
        {
            Index = index;
            AddChildren(
                Select = new LedSwitchAssignerControlViewModel(),
                In = new LedSwitchAssignerControlViewModel(),
                Frequency = new RealAssignerControlViewModel(),
                Gain = new RealAssignerControlViewModel(),
                Q = new RealAssignerControlViewModel(),
                FreqDisplay = new LabelDisplayViewModel(),
                GainDisplay = new LabelDisplayViewModel(),
                QDisplay = new LabelDisplayViewModel()
            );
        }

        public int Index { get; private set; }

        public LedSwitchAssignerControlViewModel Select { get; private set; }

        public LedSwitchAssignerControlViewModel In { get; private set; }

        public RealAssignerControlViewModel Frequency { get; private set; }

        public RealAssignerControlViewModel Gain { get; private set; }

        public RealAssignerControlViewModel Q { get; private set; }

        public LabelDisplayViewModel FreqDisplay { get; private set; }

        public LabelDisplayViewModel GainDisplay { get; private set; }

        public LabelDisplayViewModel QDisplay { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Select, "Select" + Index },
                { In, "In" + Index }
            });
            new AssignerScope(assignerScope) { Index = Index }.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Frequency, "Frequency" },
                { Gain, "Gain" },
                { Q, "Q" },
                { FreqDisplay, "FreqDisplay" },
                { GainDisplay, "GainDisplay" },
                { QDisplay, "QDisplay" }
            });
        }
    }
}
