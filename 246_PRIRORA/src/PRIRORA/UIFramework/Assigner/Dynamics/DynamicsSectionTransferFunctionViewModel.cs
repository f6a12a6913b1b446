/*
 * Base view model for a dynamics transfer-function graph. It holds the plot point count, graph
 * calculator, colour, output validity and in-circuit switch, and raises PropertyChanged when they
 * change. Derived classes supply the calculator and the control wiring, and implement LoadInScope
 * to attach controls for a scope.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Dynamics
{
    public abstract class DynamicsSectionTransferFunctionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Decibel span of the plot; the gate subclass passes it to its calculator.
        /// </summary>
        public const double PlotRangeDb = 80.0;
        private int numPlotPoints;
        private LedColourType graphColour;
        private DynGraphCalc graphCalculator;
        private OutputValidity graphOutputValidity;
        private LedSwitchAssignerControlViewModel inCircuitSwitch;

        public abstract void LoadInScope(AssignerScope assignerScope);

        protected DynamicsSectionTransferFunctionViewModel(int numPlotPoints)
        {
            NumPlotPoints = numPlotPoints;
        }

        public int NumPlotPoints
        {
            get => numPlotPoints;
            // Unlike the other setters, this one notifies even when the value is unchanged.
            protected set
            {
                numPlotPoints = value;
                OnPropertyChanged(nameof(NumPlotPoints));
            }
        }

        public LedColourType GraphColour
        {
            get => graphColour;
            protected set
            {
                if (graphColour == value)
                {
                    return;
                }
                graphColour = value;
                OnPropertyChanged(nameof(GraphColour));
            }
        }

        public DynGraphCalc GraphCalculator
        {
            get => graphCalculator;
            protected set
            {
                // The casts to object make these reference comparisons. A new instance that merely
                // compares equal still counts as a change and is announced.
                if ((object)graphCalculator == value)
                {
                    return;
                }
                graphCalculator = value;
                OnPropertyChanged(nameof(GraphCalculator));
            }
        }

        public OutputValidity GraphOutputValidity
        {
            get => graphOutputValidity;
            protected set
            {
                if (graphOutputValidity == value)
                {
                    return;
                }
                graphOutputValidity = value;
                OnPropertyChanged(nameof(GraphOutputValidity));
            }
        }

        public LedSwitchAssignerControlViewModel InCircuitSwitch
        {
            get => inCircuitSwitch;
            set
            {
                if ((object)inCircuitSwitch == value)
                {
                    return;
                }
                inCircuitSwitch = value;
                OnPropertyChanged(nameof(InCircuitSwitch));
            }
        }
    }
}
