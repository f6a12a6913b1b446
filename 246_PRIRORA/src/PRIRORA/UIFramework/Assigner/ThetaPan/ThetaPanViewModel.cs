using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner.ThetaPan
{
    /// <summary>
    /// A path's theta pan: its angle, spread and width values, bound as "ThetaAngle", "ThetaSpread"
    /// and "ThetaWidth" under the caller's scope (the path's "PanThetaAngle", "PanThetaSpread" and
    /// "PanThetaWidth" functions), with the height and bottom-top values of the pan display it is
    /// given and does not bind. Spread and width are bound only when asked for.
    /// </summary>
    public class ThetaPanViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public ThetaPanViewModel(bool withSpread, bool withWidth, RealAssignerControlViewModel panHeight, RealAssignerControlViewModel panBottomTop)
        {
            WithSpread = withSpread;
            WithWidth = withWidth;
            PanHeight = panHeight;
            PanBottomTop = panBottomTop;
            AddChildren(PanAngle = new RealAssignerControlViewModel(),
                        PanSpread = new RealAssignerControlViewModel(),
                        PanWidth = new RealAssignerControlViewModel());
        }

        public bool WithSpread { get; private set; }

        public bool WithWidth { get; private set; }

        public RealAssignerControlViewModel PanAngle { get; private set; }

        public RealAssignerControlViewModel PanSpread { get; private set; }

        public RealAssignerControlViewModel PanWidth { get; private set; }

        /// <summary>The pan display's height value, shared for the graph.</summary>
        public RealAssignerControlViewModel PanHeight { get; private set; }

        /// <summary>The pan display's bottom-top value, shared for the graph.</summary>
        public RealAssignerControlViewModel PanBottomTop { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            var controls = new Dictionary<IBuildsAssignerControl, string> { { PanAngle, "ThetaAngle" } };
            if (WithSpread)
            {
                controls.Add(PanSpread, "ThetaSpread");
            }
            if (WithWidth)
            {
                controls.Add(PanWidth, "ThetaWidth");
            }
            assignerScope.BuildAssignerControls(controls);
        }
    }
}
