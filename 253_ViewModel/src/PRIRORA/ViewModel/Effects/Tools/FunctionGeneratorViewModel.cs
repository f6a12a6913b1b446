/*
 * Presents a function generator panel as a container of ten assigner-backed controls: four LED
 * switches, two selectable real values and four real-valued graph readouts. The constructor
 * creates each child and registers it with AddChildren. LoadInScope then binds every one of them
 * under a fixed name in the given AssignerScope. The class keeps no event handlers or lists of its
 * own, and EffectType is always FuncGen.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Tools
{
    public class FunctionGeneratorViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private LedSwitchAssignerControlViewModel oneKTone;
        private LedSwitchAssignerControlViewModel oscillator;
        private LedSwitchAssignerControlViewModel pinkNoise;
        private LedSwitchAssignerControlViewModel whiteNoise;
        private SelectableRealAssignerControlData freq;
        private SelectableRealAssignerControlData gain;
        private RealAssignerControlViewModel whiteNoiseGraph;
        private RealAssignerControlViewModel pinkNoiseGraph;
        private RealAssignerControlViewModel oscillatorGraph;
        private RealAssignerControlViewModel oneKGraph;

        public FunctionGeneratorViewModel()
        {
            // Every child created here is also listed in LoadInScope; a new control has to be
            // added in both places, or it is registered as a child but never passed to
            // BuildAssignerControls.
            AddChildren(new UIFramework.ViewModel[]
                            {
                                OneKTone = new LedSwitchAssignerControlViewModel(),
                                Oscillator = new LedSwitchAssignerControlViewModel(),
                                PinkNoise = new LedSwitchAssignerControlViewModel(),
                                WhiteNoise = new LedSwitchAssignerControlViewModel(),
                                Freq = new SelectableRealAssignerControlData(),
                                Gain = new SelectableRealAssignerControlData(),
                                WhiteNoiseGraph = new RealAssignerControlViewModel(),
                                PinkNoiseGraph = new RealAssignerControlViewModel(),
                                OscillatorGraph = new RealAssignerControlViewModel(),
                                OneKGraph = new RealAssignerControlViewModel(),
                            });
        }

        /// <summary>
        /// Constant; unlike the phase scope panel, this panel does not take its type as a
        /// constructor parameter.
        /// </summary>
        public EffectsRackType EffectType { get { return EffectsRackType.FuncGen; } }

        public LedSwitchAssignerControlViewModel OneKTone { get { return oneKTone; } private set { oneKTone = value; } }
        public LedSwitchAssignerControlViewModel Oscillator { get { return oscillator; } private set { oscillator = value; } }
        public LedSwitchAssignerControlViewModel PinkNoise { get { return pinkNoise; } private set { pinkNoise = value; } }
        public LedSwitchAssignerControlViewModel WhiteNoise { get { return whiteNoise; } private set { whiteNoise = value; } }

        public SelectableRealAssignerControlData Freq { get { return freq; } private set { freq = value; } }
        public SelectableRealAssignerControlData Gain { get { return gain; } private set { gain = value; } }

        public RealAssignerControlViewModel WhiteNoiseGraph { get { return whiteNoiseGraph; } private set { whiteNoiseGraph = value; } }
        public RealAssignerControlViewModel PinkNoiseGraph { get { return pinkNoiseGraph; } private set { pinkNoiseGraph = value; } }
        public RealAssignerControlViewModel OscillatorGraph { get { return oscillatorGraph; } private set { oscillatorGraph = value; } }
        public RealAssignerControlViewModel OneKGraph { get { return oneKGraph; } private set { oneKGraph = value; } }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Two names differ from their property names: OneKTone is bound as "1KTone" and
            // OneKGraph as "1kGraph", with a lowercase k. These strings are used exactly as
            // written, so they cannot be inferred from the property names or made to match their
            // case without changing the binding.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                 {
                                                     {OneKTone, "1KTone"},
                                                     {Oscillator, "Oscillator"},
                                                     {PinkNoise, "PinkNoise"},
                                                     {WhiteNoise, "WhiteNoise"},
                                                     {Freq, "Freq"},
                                                     {Gain, "Gain"},
                                                     {WhiteNoiseGraph, "WhiteNoiseGraph"},
                                                     {PinkNoiseGraph, "PinkNoiseGraph"},
                                                     {OscillatorGraph, "OscillatorGraph"},
                                                     {OneKGraph, "1kGraph"}
                                                 });
        }
    }
}
