using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.GUIFramework.Assigner.Converters
{
    /// <summary>
    /// Helper object to calculate the values required to correctly draw the width bars on the panner graph.
    /// Calclation is dependant on datasources in the view models rather than the control values,
    /// which means we can have a single object registering the changed events and raising
    /// a single event which is handled by the controls without the control being aware of the data
    /// source.  This also removes the need for the controls to use multibindings and converters.
    /// </summary>
    ///
    public class PanWidthBarParamsCalculator
    {
        private const double WidthBarNonInvalidZeroThreshold = 0.005;

        /// <summary>
        /// Control positions are treated as running from 0 to 10, with 5 as the centre.
        /// </summary>
        private static readonly double WidthMaxValue = Math.Abs(10.0);

        private RealAssignerControlViewModel _panVm;
        private RealAssignerControlViewModel _widthVm;

        public event EventHandler ParamsChanged;

        public NetworkTypes.OutputValidity OutputValid { get; private set; }
        public bool InvertedWidth { get; private set; }
        public bool WidthActive { get; private set; }
        public double PanPosition { get; private set; }
        public double WidthProportion { get; private set; }
        public bool PanIsAtCentre { get; private set; }

        /// <summary>
        /// Detaches the handlers from the previous view models before attaching to the new ones, so
        /// events are never handled twice. Either argument may be null, in which case the defaults
        /// below are used.
        /// </summary>
        public void SetViewModels(RealAssignerControlViewModel panVm, RealAssignerControlViewModel widthVm)
        {
            if (_panVm != null) // If we had a panning channel before, de-register it and all its settings
            {
                _panVm.OutputValidityChanged -= PolicyChanged;
                _panVm.Value.ControlPositionChanged -= PolicyChanged;
                _panVm.Value.ZeroPositionChanged -= PolicyChanged;
            }

            if (_widthVm != null) // Same with width channel
            {
                _widthVm.OutputValidityChanged -= PolicyChanged;
                _widthVm.Value.ControlPositionChanged -= PolicyChanged;
                _widthVm.Value.ZeroPositionChanged -= PolicyChanged;
            }

            _panVm = panVm;
            _widthVm = widthVm;

            if (_panVm != null)
            {
                _panVm.OutputValidityChanged += PolicyChanged;
                _panVm.Value.ControlPositionChanged += PolicyChanged;
                _panVm.Value.ZeroPositionChanged += PolicyChanged;
            }

            if (_widthVm != null)
            {
                _widthVm.OutputValidityChanged += PolicyChanged;
                _widthVm.Value.ControlPositionChanged += PolicyChanged;
                _widthVm.Value.ZeroPositionChanged += PolicyChanged;
            }

            // Recalculates straight away so the properties match the new view models. The event is
            // raised only if something has changed.
            CoreRecalcParams();
        }

        private void PolicyChanged(object o, EventArgs e)
        {
            CoreRecalcParams();
        }

        private void CoreRecalcParams()
        {
            // Default values:
            NetworkTypes.OutputValidity panOutputValid = NetworkTypes.OutputValidity.OutputInvalid;
            // When the pan is invalid or missing, the values are centred with no width. For
            // example, the position is 0.5 with a width proportion of 0.
            double panPosition = 0.5;
            double widthProportion = 0.0;
            bool invertedWidth = false;
            bool panAtCentre = true;
            bool panActive = false;

            if (_panVm != null)
            {
                panOutputValid = _panVm.OutputValid;
                //panner position value based on display min/max on graph
                if (panOutputValid == NetworkTypes.OutputValidity.OutputValid)
                {
                    panPosition = GetValueFromControlPosition(_panVm.Value);
                    panAtCentre = IsAtCentre(_panVm.Value);

                    // The width is used only when the pan is valid too. A valid width with an
                    // invalid pan still gives a proportion of 0.
                    panActive = _widthVm != null && _widthVm.OutputValid == NetworkTypes.OutputValidity.OutputValid;
                    if (panActive)
                    {
                        widthProportion = GetWidthFromControlPosition(_widthVm.Value);
                        invertedWidth = IsInTopHalf(_widthVm.Value);
                    }
                }
            }

            // Check if the properties have changed, if so fire change notification
            if (panOutputValid != OutputValid || invertedWidth != InvertedWidth || panActive != WidthActive
                || panAtCentre != PanIsAtCentre || Differ(panPosition, PanPosition) || Differ(widthProportion, WidthProportion))
            {
                OutputValid = panOutputValid;
                WidthActive = panActive;
                InvertedWidth = invertedWidth;
                PanIsAtCentre = panAtCentre;
                PanPosition = panPosition;
                WidthProportion = widthProportion;

                ParamsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private double GetValueFromControlPosition(RealValueViewModel model)
        {
            // Clamps the position to 0..10 and scales it to 0..1. For example, 7.5 gives 0.75.
            var controlPosition = model.ControlPosition;

            // Limit control position
            if (controlPosition < 0)
            {
                controlPosition = 0;
            }
            if (controlPosition > 10)
            {
                controlPosition = 10;
            }

            // Scale between 0 and 1
            return controlPosition / (WidthMaxValue);
        }

        private double GetWidthFromControlPosition(RealValueViewModel model)
        {
            // Gives the distance from the centre as a fraction of half the range. For example, 2
            // gives |5 - 2| / 5 = 0.6. This result is not clamped, so a position outside 0..10
            // gives more than 1.
            var halfWidthMaxValue = (WidthMaxValue / 2);
            //width bar new range is 0 -> 5 using 10 to determine half way
            return Math.Abs(halfWidthMaxValue - model.ControlPosition) / halfWidthMaxValue;
        }

        private bool IsAtCentre(RealValueViewModel model)
        {
            var halfWidthMaxValue = (WidthMaxValue / 2);
            // Positions within 0.1 of the centre, so from 4.9 to 5.1 exclusive, count as centred.
            const double flipPositionWhenWidthPositionIs = 0.1;

            return Math.Abs(model.ControlPosition - halfWidthMaxValue) < flipPositionWhenWidthPositionIs;
        }

        private bool IsInTopHalf(RealValueViewModel model)
        {
            // A position below 5 marks the width as inverted.
            return model.ControlPosition < (WidthMaxValue / 2);
        }

        //cut down on double weirdness
        private static bool Differ(double a, double b)
        {
            return Math.Abs(a - b) > WidthBarNonInvalidZeroThreshold;
        }
    }
}
