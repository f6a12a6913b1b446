using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// A path's panner: left-right and width, and front-rear and depth, each a value with its
    /// select switch, bound as "Pan.LeftRight", "Pan.Width", "Pan.FrontRear" and "Pan.Depth" under
    /// the caller's scope. A mono panner has no width; front-rear and depth are a binaural (surround)
    /// panner's.
    /// </summary>
    public class PannerViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public PannerViewModel(bool bindaural, bool mono)
        {
            Bindaural = bindaural;
            Mono = mono;
            AddChildren(LeftRight = new SelectableRealAssignerControlData(),
                        Width = new SelectableRealAssignerControlData(),
                        FrontRear = new SelectableRealAssignerControlData(),
                        Depth = new SelectableRealAssignerControlData());
        }

        public bool Bindaural { get; private set; }

        public bool Mono { get; private set; }

        public SelectableRealAssignerControlData LeftRight { get; private set; }

        public SelectableRealAssignerControlData Width { get; private set; }

        public SelectableRealAssignerControlData FrontRear { get; private set; }

        public SelectableRealAssignerControlData Depth { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            var controls = new Dictionary<IBuildsAssignerControl, string> { { LeftRight, "LeftRight" } };
            if (!Mono)
            {
                controls.Add(Width, "Width");
            }
            if (Bindaural)
            {
                controls.Add(FrontRear, "FrontRear");
                controls.Add(Depth, "Depth");
            }
            assignerScope.Extend("Pan.").BuildAssignerControls(controls);
        }
    }
}
