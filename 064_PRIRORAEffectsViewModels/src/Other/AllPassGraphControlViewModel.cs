/*
 * Holds the child controls of an all-pass response graph and keeps a single-curve graph calculator
 * in step with the graph display's parameters. The constructor builds the calculator, registers
 * eight child view models, then subscribes to the display's parameter-change event. Each later
 * change pushes the display's current parameters into calculator slot 0. LoadInScope binds each
 * child to a named control in the assigner scope, so the children must already exist when a scope
 * loads them.
 */
namespace PRIRORA.Effects.ViewModels.Other
{
    using System;
    using UIFramework.Assigner;

    public class AllPassGraphControlViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public AllPassGraphControlViewModel()
        {
            // The calculator is created before the event subscription below, because the handler
            // reads GraphCalc as soon as the display raises a change; reversing the order could
            // hit a null calculator.
            GraphCalc = new DisplayUtils.MultiEQGraphCalc(numCalcs, samplesPerCurve, samplesPerOctave, 1, false, true, 180);

            AddChildren(
                AllPassInLed = new LedAssignerControlViewModel(),
                AllPassGraphDisplay = new EQGraphViewModel(),
                AllPassSelected = new LedSwitchAssignerControlViewModel(),
                AllPassFreqAdjust = new RealAssignerControlViewModel(),
                AllPassQAdjust = new RealAssignerControlViewModel(),
                AllPassFreqLabel = new LabelDisplayViewModel(),
                AllPassQLabel = new LabelDisplayViewModel(),
                SecondOrderLed = new LedAssignerControlViewModel());

            AllPassGraphDisplay.EQGraphParamsChanged += ConnectStoreAndAddCommand;
        }

        private const double numCalcs = 17;
        private const double samplesPerCurve = 23000;
        private const int samplesPerOctave = 500;
        private const int numGraphs = 1;

        public LedAssignerControlViewModel AllPassInLed { get; private set; }

        public EQGraphViewModel AllPassGraphDisplay { get; private set; }

        public LedSwitchAssignerControlViewModel AllPassSelected { get; private set; }

        public RealAssignerControlViewModel AllPassFreqAdjust { get; private set; }
        public RealAssignerControlViewModel AllPassQAdjust { get; private set; }

        public LabelDisplayViewModel AllPassFreqLabel { get; private set; }
        public LabelDisplayViewModel AllPassQLabel { get; private set; }

        public LedAssignerControlViewModel SecondOrderLed { get; private set; }

        public DisplayUtils.MultiEQGraphCalc GraphCalc { get; private set; }

        private void ConnectStoreAndAddCommand(object sender, EventArgs e)
        {
            // Slot 0 is the only index this class ever updates, and it is always refreshed from
            // the display's current EQGraphParams rather than from the event arguments.
            GraphCalc.Update(0, AllPassGraphDisplay.EQGraphParams);
        }

        #region ILoadsInAssignerScope implementation

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Keys are the child instances and values are the names looked up in the scope. The
            // adjust controls bind to the Thumb names, while the labels take the bare AllPassFreq
            // and AllPassQ names.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { AllPassInLed, "AllPassInLed" },
                { AllPassGraphDisplay, "AllPassGraphDisplay" },
                { AllPassSelected, "AllPassSelected" },
                { AllPassFreqAdjust, "AllPassFreqThumb" },
                { AllPassQAdjust, "AllPassQThumb" },
                { AllPassFreqLabel, "AllPassFreq" },
                { AllPassQLabel, "AllPassQ" },
                { SecondOrderLed, "SecondOrderLed" }
            });
        }

        #endregion
    }
}
