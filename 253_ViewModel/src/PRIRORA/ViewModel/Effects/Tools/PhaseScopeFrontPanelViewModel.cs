/*
 * Presents a phase scope front panel whose layout depends on the EffectsRackType passed to the
 * constructor. The constructor always creates a basic sub-panel, a zoom control and two
 * phase-invert switches. It adds a Lissajous graph only for LissajousCorrelometer, or a jellyfish
 * graph only for JellyfishCorrelometer. LoadInScope repeats those type checks: it loads the nested
 * panel and the graph through ExtendAndLoad under dotted prefixes and binds the simple controls
 * with BuildAssignerControls.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.Effects.Tools.PhaseScope;
using System.Collections.Generic;


namespace PRIRORA.ViewModel.Effects.Tools
{
    public class PhaseScopeFrontPanelViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Set once in the constructor through a private setter, so the checks in the constructor
        /// and in LoadInScope always see the same value.
        /// </summary>
        private EffectsRackType effectType;
        private PhaseScopeBasicFrontPanelVm phaseScopeBasic;
        private SelectableRealAssignerControlData zoom;
        private LedSwitchAssignerControlViewModel xPhaseInvert;
        private LedSwitchAssignerControlViewModel yPhaseInvert;
        private LissajousGraphViewModel lissaGraph;
        private JellyfishGraphViewModel jellyfishGraph;

        public PhaseScopeFrontPanelViewModel(EffectsRackType effectType)
        {
            EffectType = effectType;
                
                
            AddChildren(new UIFramework.ViewModel[]
                            {
                                PhaseScopeBasic = new PhaseScopeBasicFrontPanelVm(),
                                Zoom = new SelectableRealAssignerControlData(),
                                XPhaseInvert = new LedSwitchAssignerControlViewModel(),
                                YPhaseInvert = new LedSwitchAssignerControlViewModel(),
                            });

            // For any type that is neither correlometer, both graph properties stay null and only
            // the basic panel, zoom and invert switches exist.
            if (EffectType == EffectsRackType.LissajousCorrelometer)
            {
                AddChildren(new UIFramework.ViewModel[]
                {
                    LissaGraph = new LissajousGraphViewModel(),
                });          
            }

            if (EffectType == EffectsRackType.JellyfishCorrelometer)
            {
                AddChildren(new UIFramework.ViewModel[]
                {
                    JellyfishGraph = new JellyfishGraphViewModel(),
                });
            }
        }

        public EffectsRackType EffectType { get { return effectType; } private set { effectType = value; } }
        public PhaseScopeBasicFrontPanelVm PhaseScopeBasic { get { return phaseScopeBasic; } private set { phaseScopeBasic = value; } }
        public SelectableRealAssignerControlData Zoom { get { return zoom; } private set { zoom = value; } }
        public LedSwitchAssignerControlViewModel XPhaseInvert { get { return xPhaseInvert; } private set { xPhaseInvert = value; } }
        public LedSwitchAssignerControlViewModel YPhaseInvert { get { return yPhaseInvert; } private set { yPhaseInvert = value; } }
        public LissajousGraphViewModel LissaGraph { get { return lissaGraph; } private set { lissaGraph = value; } }
        public JellyfishGraphViewModel JellyfishGraph { get { return jellyfishGraph; } private set { jellyfishGraph = value; } }


        public void LoadInScope(AssignerScope assignerScope)
        {
            // The basic panel is loaded as a nested scope rather than as a single control, with
            // "BasicPanel." as its prefix, and it is loaded before the panel's own controls.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                                            {
                                                {"BasicPanel.", PhaseScopeBasic}
                                            });
            
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        {Zoom,"Zoom"},
                                                        {XPhaseInvert, "XPhaseInvert"},
                                                        {YPhaseInvert, "YPhaseInvert"},
                                                    });
            // These checks match the constructor, so a graph is handed to ExtendAndLoad only when
            // it was created; for other types neither graph is loaded.
            if (EffectType == EffectsRackType.JellyfishCorrelometer)
            {
                assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                                            {
                                                {"JellyfishGraph.", JellyfishGraph}
                                            });
            }

            if (EffectType == EffectsRackType.LissajousCorrelometer)
            {
                assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                                            {
                                                {"LissajousGraph.", LissaGraph}
                                            });
            }
        }
    }
}
