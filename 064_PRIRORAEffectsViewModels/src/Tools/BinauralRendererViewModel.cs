/*
 * Provides the view model for a binaural renderer effect, holding an LFE mute switch, an LFE gain
 * control, input and output meters and, optionally, a label for the gain. The constructor creates
 * these controls and adds them as children, and LoadInScope later binds each one to an assigner
 * scope under a string key. Both steps read the same makeLabelVms flag, so the label is bound only
 * if it was created.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using PRIRORA.UIFramework;

namespace PRIRORA.Effects.ViewModels.Tools
{
    public class BinauralRendererViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly EffectsRackType effectType;
        private readonly LedSwitchAssignerControlViewModel lfeMute;
        private readonly SelectableRealAssignerControlData lfeGain;
        private readonly LabelDisplayViewModel lfeGainLabel;
        private readonly MeterViewModel inputMeter;
        private readonly MeterViewModel outputMeter;
        private readonly bool makeLabelVms;
        public BinauralRendererViewModel(EffectsRackType type, bool makeLabelVms)
        {
            // Only the small, medium and large binaural renderer types pass this assertion.
            PriroraAssert.Assert(type == EffectsRackType.BinauralRendererSmall || type == EffectsRackType.BinauralRendererLarge ||
                             type == EffectsRackType.BinauralRendererMedium);

            this.effectType = type;
            this.makeLabelVms = makeLabelVms;

            // Each assignment inside the call stores the control in its field and also passes it
            // to AddChildren. The input meter allows 8 main and 8 secondary bars, while the output
            // meter allows 2.
            AddChildren(
                this.lfeMute = new LedSwitchAssignerControlViewModel(),
                this.lfeGain = new SelectableRealAssignerControlData(),
                this.inputMeter = new MeterViewModel()
                {
                    MaxDisplayBars = 8,
                    MaxSecondaryDisplayBars = 8
                },
                this.outputMeter = new MeterViewModel()
                {
                    MaxDisplayBars = 2
                }
            );

            if (this.makeLabelVms)
            {
                AddChildren(
                    this.lfeGainLabel = new LabelDisplayViewModel()
                );
            }
        }

        public EffectsRackType EffectType => this.effectType;
        public LedSwitchAssignerControlViewModel LfeMute => this.lfeMute;
        public SelectableRealAssignerControlData LfeGain => this.lfeGain;
        /// <summary>
        /// Returns null when makeLabelVms was false, because the label is never created in that
        /// case.
        /// </summary>
        public LabelDisplayViewModel LfeGainLabel => this.lfeGainLabel;
        public MeterViewModel InputMeter => this.inputMeter;
        public MeterViewModel OutputMeter => this.outputMeter;

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each control is bound under the string key paired with it here.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { LfeMute, "LfeMute" },
                { LfeGain, "LfeGain" },
                { InputMeter, "InputMeter" },
                { OutputMeter, "OutputMeter" }
            });
            
            // Checking the flag keeps a null label from being passed to the scope.
            if (this.makeLabelVms)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { LfeGainLabel, "LfeGain.Label" }
                });
            }
        }
    }
}
