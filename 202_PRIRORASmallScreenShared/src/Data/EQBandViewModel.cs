using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data
{
    /// <summary>
    /// One band of the small screen's parametric EQ: its select switch, frequency, gain and Q
    /// controls and its reset switch, all built under the same names for every band, the band's
    /// number being the controls' index.
    /// </summary>
    public class EQBandViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public EQBandViewModel(int number)
        {
            Number = number;
            AddChildren(
                Select = new LedSwitchAssignerControlViewModel(),
                Frequency = new RealAssignerControlViewModel(),
                Gain = new RealAssignerControlViewModel(),
                Q = new RealAssignerControlViewModel(),
                Reset = new LedSwitchAssignerControlViewModel()
            );
        }

        public int Number { get; private set; }

        public LedSwitchAssignerControlViewModel Select { get; private set; }

        public RealAssignerControlViewModel Frequency { get; private set; }

        public RealAssignerControlViewModel Gain { get; private set; }

        public RealAssignerControlViewModel Q { get; private set; }

        public LedSwitchAssignerControlViewModel Reset { get; private set; }

        /// <summary>
        /// Under the EQ's "Band" scope the names are "BandSelect", "BandFrequency", "BandGain",
        /// "BandQ" and "BandReset", at the band's number.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            new AssignerScope(assignerScope) { Index = Number }.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Select, "Select" },
                { Frequency, "Frequency" },
                { Gain, "Gain" },
                { Q, "Q" },
                { Reset, "Reset" }
            });
        }
    }
}
