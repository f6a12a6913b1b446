/*
 * Chooses, by effects rack type, which phase scope graph a small-screen panel loads into an
 * assigner scope. The constructor records the rack type and creates every child, including both
 * graph view models, whatever the type. LoadInScope always loads the basic small-screen panel
 * under "BasicPanel.". It then adds the Lissajous controls and graph only for LissajousPhaseScope,
 * or the Jellyfish graph only for JellyfishPhaseScope. Any other rack type loads just the basic
 * panel.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Tools.PhaseScope
{
    public class PhaseScopeSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private EffectsRackType rackType;
        private PhaseScopeBasicSmallScreenVm phaseScopeBasic;
        private LissajousGraphViewModel lissajousGraph;
        private LedSwitchAssignerControlViewModel yPhaseInvert;
        private LedSwitchAssignerControlViewModel xPhaseInvert;
        private RealAssignerControlViewModel zoomBar;
        private JellyfishGraphViewModel jellyfishGraph;

        /// <summary>
        /// The setter is public, and LoadInScope reads the value when it runs, so a change made
        /// before loading selects a different graph.
        /// </summary>
        public EffectsRackType FxRackType
        {
            get { return rackType; }
            set { rackType = value; }
        }


        /// <summary>
        /// A fixed relative image path, the same for every rack type.
        /// </summary>
        public string PhaseScopeImage
        {
            get { return @"Tools\PhaseScope\PhaseSc-57-vis.png"; }
        }

        public PhaseScopeBasicSmallScreenVm PhaseScopeBasic
        {
            get { return phaseScopeBasic; }
            private set { phaseScopeBasic = value; }
        }

        public LissajousGraphViewModel LissajousGraph
        {
            get { return lissajousGraph; }
            private set { lissajousGraph = value; }
        }

        public LedSwitchAssignerControlViewModel YPhaseInvert
        {
            get { return yPhaseInvert; }
            private set { yPhaseInvert = value; }
        }

        public LedSwitchAssignerControlViewModel XPhaseInvert
        {
            get { return xPhaseInvert; }
            private set { xPhaseInvert = value; }
        }

        public RealAssignerControlViewModel ZoomBar
        {
            get { return zoomBar; }
            private set { zoomBar = value; }
        }

        public JellyfishGraphViewModel JellyfishGraph
        {
            get { return jellyfishGraph; }
            private set { jellyfishGraph = value; }
        }


        /// <summary>
        /// Children are created for both graph types even though LoadInScope loads at most one of
        /// them, so both graph properties are non-null whatever fxRackType is.
        /// </summary>
        public PhaseScopeSmallScreenViewModel(EffectsRackType fxRackType)
        {
            FxRackType = fxRackType;

            AddChildren(
                PhaseScopeBasic = new PhaseScopeBasicSmallScreenVm()
            );

            AddChildren(
                LissajousGraph = new LissajousGraphViewModel(),
                YPhaseInvert = new LedSwitchAssignerControlViewModel(),
                XPhaseInvert = new LedSwitchAssignerControlViewModel(),
                ZoomBar = new RealAssignerControlViewModel()
            );

            AddChildren(
                JellyfishGraph = new JellyfishGraphViewModel()
            );

        }


        public void LoadInScope(AssignerScope assignerScope)
        {
            // The basic panel is loaded first and unconditionally, under a key that ends in a dot,
            // as the graph keys below also do.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                {"BasicPanel.", PhaseScopeBasic}
            });

            // The two checks are separate ifs on a single value, so at most one of the branches
            // runs.
            if (FxRackType == EffectsRackType.LissajousPhaseScope)
            {
                // The phase invert switches and the zoom bar are bound only in the Lissajous case;
                // for other rack types this method leaves them unbound.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {YPhaseInvert, "YPhaseInvert" },
                    {XPhaseInvert, "XPhaseInvert" },
                    {ZoomBar, "ZoomBar" }
                });

                // The graph is loaded after its controls have been built.
                assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                {
                    {"LissajousGraph.", LissajousGraph }
                });
            }

            if (FxRackType == EffectsRackType.JellyfishPhaseScope)
            {
                // The Jellyfish graph is only loaded; this class binds no controls of its own for
                // it.
                assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                {
                    {"JellyfishGraph.", JellyfishGraph }
                });
            }
        }
    }
}
