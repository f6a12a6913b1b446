using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// The bay's compressor: threshold, ratio, knee, make-up gain and mix, bound by their console
    /// names ("CompThreshold", ...) in the caller's scope.
    /// </summary>
    public class CompressorViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public CompressorViewModel()
        {
            AddChildren(
                Threshold = new RealAssignerControlViewModel(),
                Ratio = new RealAssignerControlViewModel(),
                Knee = new RealAssignerControlViewModel(),
                Gain = new RealAssignerControlViewModel(),
                Mix = new RealAssignerControlViewModel());
        }

        public RealAssignerControlViewModel Threshold { get; private set; }

        public RealAssignerControlViewModel Ratio { get; private set; }

        public RealAssignerControlViewModel Knee { get; private set; }

        public RealAssignerControlViewModel Gain { get; private set; }

        public RealAssignerControlViewModel Mix { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Threshold, "CompThreshold" },
                { Ratio, "CompRatio" },
                { Knee, "CompKnee" },
                { Gain, "CompGain" },
                { Mix, "CompMix" }
            });
        }
    }
}
