/*
 * Drives a gate transfer-function graph from the threshold, knee, depth, ratio and invert-mode
 * controls that a derived class assigns. Each setter moves its event handlers from the old control
 * to the new one. Each value change pushes just that one parameter into the GateDynGraphCalc
 * created in the constructor. Validity changes and the threshold's colour feed the base class's
 * GraphOutputValidity and GraphColour. Ratio and invert changes also recompute EffectiveRatio.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.UIFramework.Assigner.Dynamics
{
    public abstract class DynamicsSectionGateTransferFunctionViewModel : DynamicsSectionTransferFunctionViewModel
    {
        /// <summary>
        /// Handlers are attached to a control only while it is stored in one of these fields.
        /// </summary>
        private RealAssignerControlViewModel thresholdVm;
        private RealAssignerControlViewModel kneeVm;
        private RealAssignerControlViewModel depthVm;
        private RealAssignerControlViewModel ratioVm;
        private LedSwitchAssignerControlViewModel invertModeSwitchVm;
        /// <summary>
        /// The ratio as shown to the user, mirrored about 1.0 while invert mode is on.
        /// </summary>
        private double effectiveRatio;
        protected DynamicsSectionGateTransferFunctionViewModel(int numPlotPoints)
            : base(numPlotPoints)
        {
            // Replaces the base calculator with a gate calculator, using the same point count and
            // the 80 dB PlotRangeDb. The change handlers below rely on GraphCalculator holding
            // this type.
            GraphCalculator = new GateDynGraphCalc(numPlotPoints, PlotRangeDb);
        }

        /// <summary>
        /// Typed view of GraphCalculator; it is null unless the calculator is a GateDynGraphCalc.
        /// </summary>
        private GateDynGraphCalc GateGraphCalculator => GraphCalculator as GateDynGraphCalc;

        protected RealAssignerControlViewModel ThresholdRealVm
        {
            get => thresholdVm;
            set
            {
                // Detaches from the previous control first, so a replaced control stops driving
                // this graph and no handler is attached twice.
                if (thresholdVm != null)
                {
                    thresholdVm.Value.InputValueChanged -= OnThresholdChanged;
                    thresholdVm.OutputValidityChanged -= OnOutputValidityChanged;
                    thresholdVm.MainColourChanged -= OnMainColourChanged;
                }
                thresholdVm = value;
                // Assigning null leaves no handlers attached. Threshold is the only control whose
                // colour changes are followed.
                if (thresholdVm != null)
                {
                    thresholdVm.Value.InputValueChanged += OnThresholdChanged;
                    thresholdVm.OutputValidityChanged += OnOutputValidityChanged;
                    thresholdVm.MainColourChanged += OnMainColourChanged;
                }
            }
        }

        protected RealAssignerControlViewModel KneeRealVm
        {
            get => kneeVm;
            set
            {
                if (kneeVm != null)
                {
                    // The knee control feeds only its value and validity; its colour is not
                    // tracked.
                    kneeVm.Value.InputValueChanged -=
                        OnKneeChanged;
                    kneeVm.OutputValidityChanged -= OnOutputValidityChanged;
                }
                kneeVm = value;
                if (kneeVm != null)
                {
                    kneeVm.Value.InputValueChanged += OnKneeChanged;
                    kneeVm.OutputValidityChanged += OnOutputValidityChanged;
                }
            }
        }

        protected RealAssignerControlViewModel DepthRealVm
        {
            get => depthVm;
            set
            {
                if (depthVm != null)
                {
                    depthVm.Value.InputValueChanged -= OnDepthChanged;
                    depthVm.OutputValidityChanged -= OnOutputValidityChanged;
                }
                depthVm = value;
                if (depthVm != null)
                {
                    depthVm.Value.InputValueChanged += OnDepthChanged;
                    depthVm.OutputValidityChanged += OnOutputValidityChanged;
                }
            }
        }

        protected RealAssignerControlViewModel RatioRealVm
        {
            get => ratioVm;
            set
            {
                if (ratioVm != null)
                {
                    ratioVm.Value.InputValueChanged -= OnRatioChanged;
                    ratioVm.OutputValidityChanged -= OnOutputValidityChanged;
                }
                ratioVm = value;
                if (ratioVm != null)
                {
                    ratioVm.Value.InputValueChanged += OnRatioChanged;
                    ratioVm.OutputValidityChanged += OnOutputValidityChanged;
                }
            }
        }

        protected LedSwitchAssignerControlViewModel InvertModeSwitchVm
        {
            get => invertModeSwitchVm;
            set
            {
                if (invertModeSwitchVm != null)
                {
                    invertModeSwitchVm.BoolLedStateChanged -= OnInvertModeChanged;
                    invertModeSwitchVm.OutputValidityChanged -= OnOutputValidityChanged;
                }
                invertModeSwitchVm = value;
                if (invertModeSwitchVm != null)
                {
                    invertModeSwitchVm.BoolLedStateChanged += OnInvertModeChanged;
                    invertModeSwitchVm.OutputValidityChanged += OnOutputValidityChanged;
                }
            }
        }

        protected void UpdateGraphOutputValidity()
        {
            // The graph counts as valid if any one assigned numeric control reports OutputValid,
            // not all of them. Because && binds tighter than ||, each null check guards only its
            // own comparison. The invert switch is not consulted, and with no controls assigned
            // the result is OutputInvalid.
            GraphOutputValidity = thresholdVm != null &&
                                      thresholdVm.OutputValid == OutputValidity.OutputValid ||
                                  kneeVm != null &&
                                      kneeVm.OutputValid == OutputValidity.OutputValid ||
                                  depthVm != null &&
                                      depthVm.OutputValid == OutputValidity.OutputValid ||
                                  ratioVm != null &&
                                      ratioVm.OutputValid == OutputValidity.OutputValid
                ? OutputValidity.OutputValid
                : OutputValidity.OutputInvalid;
        }

        protected void UpdateGraphColour()
        {
            // With no threshold control the colour keeps its last value instead of being reset.
            if (thresholdVm != null)
            {
                GraphColour = thresholdVm.MainColour;
            }
        }

        private void OnOutputValidityChanged(object sender, EventArgs e)
        {
            UpdateGraphOutputValidity();
        }

        private void OnMainColourChanged(object sender, EventArgs e)
        {
            UpdateGraphColour();
        }

        public double EffectiveRatio
        {
            get => effectiveRatio;
            set
            {
                // Skips the notification when the value is unchanged. double.Equals treats NaN as
                // equal to NaN, so repeated NaN ratios do not raise the event again.
                if (!effectiveRatio.Equals(value))
                {
                    effectiveRatio = value;
                    OnPropertyChanged(nameof(EffectiveRatio));
                }
            }
        }

        private void UpdateEffectiveRatio()
        {
            // Both the switch and the ratio control must be assigned. For example, a ratio input
            // of 0.5 gives 1.5 when inverted and 0.5 otherwise.
            EffectiveRatio = InvertModeSwitchVm.BoolLedState ? 2.0 - RatioRealVm.Value.InputValue : RatioRealVm.Value.InputValue;
        }

        private void OnThresholdChanged(object sender, EventArgs e)
        {
            // Only the threshold argument of SetValues is passed; the other optional parameters
            // take their defaults in this call.
            GateGraphCalculator.SetValues(threshold: ThresholdRealVm.Value.InputValue);
        }

        private void OnKneeChanged(object sender, EventArgs e)
        {
            GateGraphCalculator.SetValues(knee: KneeRealVm.Value.InputValue);
        }

        private void OnDepthChanged(object sender, EventArgs e)
        {
            // The depth control feeds the calculator's range parameter.
            GateGraphCalculator.SetValues(range: DepthRealVm.Value.InputValue);
        }

        private void OnRatioChanged(object sender, EventArgs e)
        {
            // EffectiveRatio uses the new input, but the graph gets the raw ratio as its slope.
            // Inversion reaches the graph separately, through the invert argument.
            UpdateEffectiveRatio();
            GateGraphCalculator.SetValues(slope: RatioRealVm.Value.InputValue);
        }

        private void OnInvertModeChanged(object sender, EventArgs e)
        {
            // EffectiveRatio is recomputed because its mirroring depends on the switch state, even
            // though the ratio itself did not change.
            UpdateEffectiveRatio();
            GateGraphCalculator.SetValues(invert: InvertModeSwitchVm.BoolLedState);
        }
    }
}
