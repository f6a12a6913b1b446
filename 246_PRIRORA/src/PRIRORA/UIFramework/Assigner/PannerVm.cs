using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A path's pan display: the graph's left-right, width, front-rear and depth values, and the
    /// height and bottom-top values a theta pan's graph shares, bound as "GraphLeftRight",
    /// "GraphWidth", "GraphFrontRear", "GraphDepth", "GraphHeight" and "GraphBottomTop" under the
    /// caller's scope (the small screen's groups name them "Pan.GraphLeftRight" and so on).
    /// </summary>
    public class PannerVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public PannerVm(bool mapOnApplied = true)
        {
            MapOnApplied = mapOnApplied;
            AddChildren(GraphLeftRight = new RealAssignerControlViewModel(),
                        GraphWidth = new RealAssignerControlViewModel(),
                        GraphFrontRear = new RealAssignerControlViewModel(),
                        GraphDepth = new RealAssignerControlViewModel(),
                        GraphHeight = new RealAssignerControlViewModel(),
                        GraphBottomTop = new RealAssignerControlViewModel());
        }

        /// <summary>The flag the callers give (false on the small screen); nothing in the build reads it yet.</summary>
        public bool MapOnApplied { get; private set; }

        public RealAssignerControlViewModel GraphLeftRight { get; private set; }

        public RealAssignerControlViewModel GraphWidth { get; private set; }

        public RealAssignerControlViewModel GraphFrontRear { get; private set; }

        public RealAssignerControlViewModel GraphDepth { get; private set; }

        public RealAssignerControlViewModel GraphHeight { get; private set; }

        public RealAssignerControlViewModel GraphBottomTop { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { GraphLeftRight, "GraphLeftRight" },
                    { GraphWidth, "GraphWidth" },
                    { GraphFrontRear, "GraphFrontRear" },
                    { GraphDepth, "GraphDepth" },
                    { GraphHeight, "GraphHeight" },
                    { GraphBottomTop, "GraphBottomTop" }
                });
        }
    }
}
