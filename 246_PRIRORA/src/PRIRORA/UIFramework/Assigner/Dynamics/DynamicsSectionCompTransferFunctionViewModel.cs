using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.UIFramework.Assigner.Dynamics
{
    /// <summary>
    /// Base for compressor transfer-function graphs: each assigned control pushes its value into a
    /// compressor graph calculator, and the graph's colour and validity follow the controls.
    /// </summary>
    public abstract class DynamicsSectionCompTransferFunctionViewModel : DynamicsSectionTransferFunctionViewModel
    {
        private RealAssignerControlViewModel thresholdVm;
        private RealAssignerControlViewModel ratioVm;
        private RealAssignerControlViewModel kneeVm;
        private RealAssignerControlViewModel makeUpVm;

        protected DynamicsSectionCompTransferFunctionViewModel(int numPlotPoints)
            : base(numPlotPoints)
        {
            GraphCalculator = new CompDynGraphCalc(numPlotPoints, PlotRangeDb);
        }

        private CompDynGraphCalc CompGraphCalculator => GraphCalculator as CompDynGraphCalc;

        protected RealAssignerControlViewModel ThresholdRealVm
        {
            get => thresholdVm;
            set
            {
                if (thresholdVm != null)
                {
                    thresholdVm.Value.InputValueChanged -= OnThresholdChanged;
                    thresholdVm.OutputValidityChanged -= OnOutputValidityChanged;
                    // As in the gate graph, the threshold control alone drives the graph colour.
                    thresholdVm.MainColourChanged -= OnMainColourChanged;
                }
                thresholdVm = value;
                if (thresholdVm != null)
                {
                    thresholdVm.Value.InputValueChanged += OnThresholdChanged;
                    thresholdVm.OutputValidityChanged += OnOutputValidityChanged;
                    thresholdVm.MainColourChanged += OnMainColourChanged;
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

        protected RealAssignerControlViewModel KneeRealVm
        {
            get => kneeVm;
            set
            {
                if (kneeVm != null)
                {
                    kneeVm.Value.InputValueChanged -= OnKneeChanged;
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

        protected RealAssignerControlViewModel MakeUpRealVm
        {
            get => makeUpVm;
            set
            {
                if (makeUpVm != null)
                {
                    makeUpVm.Value.InputValueChanged -= OnMakeUpChanged;
                    makeUpVm.OutputValidityChanged -= OnOutputValidityChanged;
                }
                makeUpVm = value;
                if (makeUpVm != null)
                {
                    makeUpVm.Value.InputValueChanged += OnMakeUpChanged;
                    makeUpVm.OutputValidityChanged += OnOutputValidityChanged;
                }
            }
        }

        /// <summary>
        /// The graph counts as valid when any one of its controls is valid; null controls count as
        /// not valid.
        /// </summary>
        protected void UpdateGraphOutputValidity()
        {
            GraphOutputValidity = thresholdVm != null && thresholdVm.OutputValid == OutputValidity.OutputValid ||
                                  ratioVm != null && ratioVm.OutputValid == OutputValidity.OutputValid ||
                                  kneeVm != null && kneeVm.OutputValid == OutputValidity.OutputValid ||
                                  makeUpVm != null && makeUpVm.OutputValid == OutputValidity.OutputValid
                ? OutputValidity.OutputValid
                : OutputValidity.OutputInvalid;
        }

        /// <summary>
        /// Colour is taken from the threshold control alone; with no threshold control the previous
        /// colour is kept.
        /// </summary>
        protected void UpdateGraphColour()
        {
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

        private void OnThresholdChanged(object sender, EventArgs e)
        {
            CompGraphCalculator.SetValues(threshold: ThresholdRealVm.Value.InputValue);
        }

        private void OnRatioChanged(object sender, EventArgs e)
        {
            CompGraphCalculator.SetValues(ratio: RatioRealVm.Value.InputValue);
        }

        private void OnKneeChanged(object sender, EventArgs e)
        {
            CompGraphCalculator.SetValues(knee: KneeRealVm.Value.InputValue);
        }

        private void OnMakeUpChanged(object sender, EventArgs e)
        {
            CompGraphCalculator.SetValues(makeupGain: MakeUpRealVm.Value.InputValue);
        }
    }
}
