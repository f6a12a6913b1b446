using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Pan folddown setup: the system default and the alternative surround folddown, each with its
    /// centre, surround and overall surround gains (value and text) and its three stereo overall
    /// gain switches, built under the "Default." and "Alternative." control prefixes.
    /// </summary>
    public sealed class PanFolddownsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const string DefaultPrefix = "Default.";
        private const string AlternativePrefix = "Alternative.";

        public PanFolddownsViewModel()
        {
            AddChildren(
                DefaultCentreGain = new DisplayStringAndRealValueViewModel(),
                DefaultSurroundGain = new DisplayStringAndRealValueViewModel(),
                DefaultSurroundFolddownOverallGain = new DisplayStringAndRealValueViewModel(),
                DefaultStereoFolddownOverallGain0dB = new LedSwitchAssignerControlViewModel(),
                DefaultStereoFolddownOverallGainMinus3dB = new LedSwitchAssignerControlViewModel(),
                DefaultStereoFolddownOverallGainMinus6dB = new LedSwitchAssignerControlViewModel(),
                AlternativeCentreGain = new DisplayStringAndRealValueViewModel(),
                AlternativeSurroundGain = new DisplayStringAndRealValueViewModel(),
                AlternativeSurroundFolddownOverallGain = new DisplayStringAndRealValueViewModel(),
                AlternativeStereoFolddownOverallGain0dB = new LedSwitchAssignerControlViewModel(),
                AlternativeStereoFolddownOverallGainMinus3dB = new LedSwitchAssignerControlViewModel(),
                AlternativeStereoFolddownOverallGainMinus6dB = new LedSwitchAssignerControlViewModel());
        }

        public DisplayStringAndRealValueViewModel DefaultCentreGain { get; private set; }
        public DisplayStringAndRealValueViewModel DefaultSurroundGain { get; private set; }
        public DisplayStringAndRealValueViewModel DefaultSurroundFolddownOverallGain { get; private set; }
        public LedSwitchAssignerControlViewModel DefaultStereoFolddownOverallGain0dB { get; private set; }
        public LedSwitchAssignerControlViewModel DefaultStereoFolddownOverallGainMinus3dB { get; private set; }
        public LedSwitchAssignerControlViewModel DefaultStereoFolddownOverallGainMinus6dB { get; private set; }

        public DisplayStringAndRealValueViewModel AlternativeCentreGain { get; private set; }
        public DisplayStringAndRealValueViewModel AlternativeSurroundGain { get; private set; }
        public DisplayStringAndRealValueViewModel AlternativeSurroundFolddownOverallGain { get; private set; }
        public LedSwitchAssignerControlViewModel AlternativeStereoFolddownOverallGain0dB { get; private set; }
        public LedSwitchAssignerControlViewModel AlternativeStereoFolddownOverallGainMinus3dB { get; private set; }
        public LedSwitchAssignerControlViewModel AlternativeStereoFolddownOverallGainMinus6dB { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadFolddown(assignerScope.Extend(DefaultPrefix), DefaultCentreGain, DefaultSurroundGain, DefaultSurroundFolddownOverallGain,
                DefaultStereoFolddownOverallGain0dB, DefaultStereoFolddownOverallGainMinus3dB, DefaultStereoFolddownOverallGainMinus6dB);
            LoadFolddown(assignerScope.Extend(AlternativePrefix), AlternativeCentreGain, AlternativeSurroundGain, AlternativeSurroundFolddownOverallGain,
                AlternativeStereoFolddownOverallGain0dB, AlternativeStereoFolddownOverallGainMinus3dB, AlternativeStereoFolddownOverallGainMinus6dB);
        }

        private static void LoadFolddown(AssignerScope folddownScope,
            DisplayStringAndRealValueViewModel centreGain,
            DisplayStringAndRealValueViewModel surroundGain,
            DisplayStringAndRealValueViewModel surroundFolddownOverallGain,
            LedSwitchAssignerControlViewModel stereoOverallGain0dB,
            LedSwitchAssignerControlViewModel stereoOverallGainMinus3dB,
            LedSwitchAssignerControlViewModel stereoOverallGainMinus6dB)
        {
            centreGain.LoadInScope(folddownScope, "CentreGain", "CentreGainText");
            surroundGain.LoadInScope(folddownScope, "SurroundGain", "SurroundGainText");
            surroundFolddownOverallGain.LoadInScope(folddownScope, "SurroundFolddownOverallGain", "SurroundFolddownOverallGainText");
            folddownScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { stereoOverallGain0dB, "StereoFolddownOverallGain0dB" },
                { stereoOverallGainMinus3dB, "StereoFolddownOverallGainMinus3dB" },
                { stereoOverallGainMinus6dB, "StereoFolddownOverallGainMinus6dB" },
            });
        }
    }
}
