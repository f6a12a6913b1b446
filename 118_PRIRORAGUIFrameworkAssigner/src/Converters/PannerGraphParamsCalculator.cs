using System;
using System.Runtime.CompilerServices;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.GUIFramework.Assigner.Converters
{
    /// <summary>
    /// Helper object to calculate the values required to correctly draw the controls on the panner graph.
    /// Calclation is dependant on datasources in the view models rather than the control values,
    /// which means we can have a single object registering the changed events and raising
    /// a single event which is handled by the controls without the control being aware of the data
    /// source.  This also removes the need for the controls to use multibindings and converters.
    /// </summary>
    public class PannerGraphParamsCalculator
    {
        #region local parameters
        private PanGraphViewModel _viewModel;
        private int _minXYRange;
        private int _maxX;
        private int _maxY;
        private double _maxWidth;
        private double _maxHeight;
        private bool _displayFullHorizSpread;
        private bool _displayFullVertSpread;
        private readonly object _syncObject = new object();
        /// <summary>
        /// The display params object contains all the params needed to draw the panner spread box.
        /// </summary>
        private readonly PanDisplayParams _displayParams = new PanDisplayParams();
        #endregion

        #region constructor
        /// <summary>
        /// The minimum of 3 applies until SetMinXYDisplayRange changes it, so _maxX and _maxY are
        /// never raised to less than this.
        /// </summary>
        public PannerGraphParamsCalculator()
        {
            _minXYRange = 3;
        }
        #endregion
        #region event handlers
        public event EventHandler DisplayParamsChanged;
        #endregion


        #region public methods
        /// <summary>
        /// Returns without recalculating or raising the event when the range is unchanged. Raising
        /// the minimum also raises _maxX and _maxY to at least the new value.
        /// </summary>
        public void SetMinXYDisplayRange(int newMinXYRange)
        {
            lock (_syncObject)
            {
                if (_minXYRange == newMinXYRange)
                {
                    return;
                }

                _minXYRange = newMinXYRange;
                // _maxX and _maxY are only raised here, never lowered, so a smaller range leaves
                // the earlier floor in place until SetMaxWidthAndHeight runs again.
                if (_maxX < _minXYRange) _maxX = _minXYRange;
                if (_maxY < _minXYRange) _maxY = _minXYRange;

                // Before AddViewModelHandlers has run there is no view model to read, so only the
                // stored values change.
                if (_viewModel != null)
                {
                    RecalcDisplayParamsX(this, EventArgs.Empty);
                    RecalcDisplayParamsY(this, EventArgs.Empty);
                }
            }
        }

        public void SetMaxWidthAndHeight(double maxWidth, double maxHeight)
        {
            lock (_syncObject)
            {
                _maxWidth = maxWidth;
                _maxHeight = maxHeight;

                // The minimum box size is 5% of the graph size, rounded down. For example, a width
                // of 100 gives 5 and a width of 40 gives 2, which is then raised to the minimum of
                // 3.
                _maxX = (int)Math.Floor(0.05 * _maxWidth); //determines the value by which the graph is broken up.  In this case value is 20 hence 100 / 20 = 5
                _maxY = (int)Math.Floor(0.05 * _maxHeight);

                if (_maxX < _minXYRange) _maxX = _minXYRange;
                if (_maxY < _minXYRange) _maxY = _minXYRange;

                if (_viewModel != null)
                {
                    RecalcDisplayParamsX(this, EventArgs.Empty);
                    RecalcDisplayParamsY(this, EventArgs.Empty);
                }
            }
        }

        public void SetOutputInvalidHorizontalPanDisplaysFullSize(bool displayFullSize)
        {
            lock (_syncObject)
            {
                _displayFullHorizSpread = displayFullSize;
                if (_viewModel != null)
                {
                    RecalcDisplayParamsX(this, EventArgs.Empty);
                }
            }
        }

        public void SetOutputInvalidVerticalPanDisplaysFullSize(bool displayFullSize)
        {
            lock (_syncObject)
            {
                _displayFullVertSpread = displayFullSize;
                if (_viewModel != null)
                {
                    RecalcDisplayParamsY(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region private methods
        private void RecalcDisplayParamsX(object o, EventArgs e)
        {
            lock (_syncObject)
            {
                // Until the width and height are at least the minimum box size, for example before
                // SetMaxWidthAndHeight has been called with a real size, nothing is calculated and
                // no event is raised.
                if (_maxWidth < _maxX || _maxHeight < _maxY)
                {
                    return;
                }

                double displayWidth;
                double displayX;
                bool inverted;
                CalculateDisplayParamsUnified(_viewModel.HorizontalPosition, _viewModel.HorizontalSpread, _viewModel.HorizontalSpreadReducesPositionToMin, _maxWidth, _maxX, _displayFullHorizSpread, out displayWidth, out displayX, out inverted);
                _displayParams.XSpreadInverted = inverted;
                _displayParams.Width = displayWidth;
                _displayParams.XOffset = displayX;

                // The event always carries the same shared PanDisplayParams instance, so a handler
                // sees later changes made to it by either axis.
                OnDisplayParamsChanged(_displayParams);
            }
        }

        private void RecalcDisplayParamsY(object o, EventArgs e)
        {
            lock (_syncObject)
            {
                if (_maxWidth < _maxX || _maxHeight < _maxY)
                {
                    return;
                }

                double displayHeight;
                double displayY;
                bool inverted;
                CalculateDisplayParamsUnified(_viewModel.VerticalPosition, _viewModel.VerticalSpread, _viewModel.VerticalSpreadReducesPositionToMin, _maxHeight, _maxY, _displayFullVertSpread, out displayHeight, out displayY, out inverted);
                _displayParams.YSpreadInverted = inverted;
                _displayParams.Height = displayHeight;
                // Normally Y is flipped so that the box's offset is measured from the bottom edge.
                // For example, a height of 100 with a box of 20 at 30 gives 100 - (20 + 30) = 50.
                // When vertical travel is inverted, the offset is used as calculated.
                _displayParams.YOffset = _viewModel.VerticalTravelInverted ? displayY : _maxHeight - (displayHeight + displayY);

                OnDisplayParamsChanged(_displayParams);
            }
        }

        /// <summary>
        /// Calculates the display size and position of the panner control.
        /// </summary>
        /// <param name="posVm">The view model representing the panner position control.</param>
        /// <param name="spreadVm">The view model representing the panner spread control.</param>
        /// <param name="syncSize">If true, when the position is at min or max, the panner spread display is equal to the spread minimum value.</param>
        /// <param name="maxGraphSize">The maximum distance that the panner can occupy.</param>
        /// <param name="minGraphSize">The minimum distance that the panner can occupy, which is it's physical size.</param>
        /// <param name="displayFullSpread">Display the panner full size if the value is invalid</param>
        /// <param name="displaySize">The width/height on the panner display.</param>
        /// <param name="displayPosition">The pixel position on the panner display.</param>
        /// <param name="inverted">Is the panner size inverted.</param>
        private void CalculateDisplayParamsUnified(RealAssignerControlViewModel posVm, RealAssignerControlViewModel spreadVm, bool syncSize, double maxGraphSize,
            double minGraphSize, bool displayFullSpread, out double displaySize, out double displayPosition, out bool inverted)
        {
            bool spreadValid = spreadVm.OutputValid == NetworkTypes.OutputValidity.OutputValid;
            bool positionValid = posVm.OutputValid == NetworkTypes.OutputValidity.OutputValid;

            // The spread input is taken as a percentage, and its sign only sets the inversion. For
            // example, -50 gives a proportion of 0.5 with inverted set to true. An invalid spread
            // counts as zero.
            double spreadProportion = spreadValid ? Math.Abs(spreadVm.Value.InputValue / 100) : 0;

            inverted = spreadValid && spreadVm.Value.InputValue < 0;

            // The full-size box is shown only when both position and spread are invalid. If either
            // is valid, the normal calculation runs.
            if (displayFullSpread && !spreadValid && !positionValid)
            {
                displaySize = maxGraphSize;
                displayPosition = 0;
            }
            else
            {
                displaySize = spreadProportion * maxGraphSize;
                // A box smaller than twice the minimum size is padded so it stays visible. For
                // example, with a minimum of 5 and a size of 4, the padding is 5 - 2 = 3, giving a
                // size of 7. At twice the minimum or more, the padding is 0.
                displayPosition = displaySize < 2.0 * minGraphSize ? minGraphSize - (displaySize / 2.0) : 0;
                displaySize = displaySize + displayPosition;
            }

            // When the position is invalid, this falls back to the midpoint of the raw minimum and
            // maximum, not a proportion. For example, a range of -100 to 100 gives 0.
            double positionProportion = positionValid ? posVm.Value.InputValue / posVm.Value.Maximum : (posVm.Value.Minimum + posVm.Value.Maximum) / 2;

            if (syncSize)
            {
                // At this point displayPosition still holds the padding from above. The box
                // travels from 0 up to the available space, and its start is capped so that at
                // least the minimum size fits.
                displayPosition = positionProportion * (maxGraphSize - displayPosition);
                if (displayPosition > maxGraphSize - minGraphSize)
                {
                    displayPosition = maxGraphSize - minGraphSize;
                }
            }
            else
            {
                // In this mode the position is centred on the graph. A proportion of -1 to 1 moves
                // the box centre by half of the available space on either side of the middle.
                displayPosition = (positionProportion * (maxGraphSize - displayPosition) / 2) - (displaySize / 2.0) + (maxGraphSize / 2.0);
            }

            //limit position so that it doesn't go below 0 or above max
            displayPosition = displayPosition.RangeLimit(0, maxGraphSize - displaySize);
        }
        #endregion

        #region wiring up to the view models
        /// <summary>
        /// Every event listed here can recalculate one axis. RemoveViewModelHandlers has to detach
        /// exactly the same list, or the view model will keep this object alive.
        /// </summary>
        public void AddViewModelHandlers(PanGraphViewModel vm)
        {
            _viewModel = vm;
            vm.HorizontalPosition.Value.MaximumChanged += RecalcDisplayParamsX;
            vm.HorizontalPosition.Value.InputValueChanged += RecalcDisplayParamsX;
            vm.HorizontalPosition.OutputValidityChanged += RecalcDisplayParamsX;
            vm.HorizontalSpread.Value.InputValueChanged += RecalcDisplayParamsX;
            vm.HorizontalSpread.OutputValidityChanged += RecalcDisplayParamsX;
            vm.HorizontalSpreadReducesPositionToMinChanged += RecalcDisplayParamsX;

            vm.VerticalPosition.Value.MaximumChanged += RecalcDisplayParamsY;
            vm.VerticalPosition.Value.InputValueChanged += RecalcDisplayParamsY;
            vm.VerticalPosition.OutputValidityChanged += RecalcDisplayParamsY;
            vm.VerticalSpread.Value.InputValueChanged += RecalcDisplayParamsY;
            vm.VerticalSpread.OutputValidityChanged += RecalcDisplayParamsY;
            vm.VerticalSpreadReducesPositionToMinChanged += RecalcDisplayParamsY;
            vm.VerticalTravelInvertedChanged += RecalcDisplayParamsY;
        }

        public void RemoveViewModelHandlers(PanGraphViewModel vm)
        {
            vm.HorizontalPosition.Value.MaximumChanged -= RecalcDisplayParamsX;
            vm.HorizontalPosition.Value.InputValueChanged -= RecalcDisplayParamsX;
            vm.HorizontalPosition.OutputValidityChanged -= RecalcDisplayParamsX;
            vm.HorizontalSpread.Value.InputValueChanged -= RecalcDisplayParamsX;
            vm.HorizontalSpread.OutputValidityChanged -= RecalcDisplayParamsX;
            vm.HorizontalSpreadReducesPositionToMinChanged -= RecalcDisplayParamsX;

            vm.VerticalPosition.Value.MaximumChanged -= RecalcDisplayParamsY;
            vm.VerticalPosition.Value.InputValueChanged -= RecalcDisplayParamsY;
            vm.VerticalPosition.OutputValidityChanged -= RecalcDisplayParamsY;
            vm.VerticalSpread.Value.InputValueChanged -= RecalcDisplayParamsY;
            vm.VerticalSpread.OutputValidityChanged -= RecalcDisplayParamsY;
            vm.VerticalSpreadReducesPositionToMinChanged -= RecalcDisplayParamsY;
            vm.VerticalTravelInvertedChanged -= RecalcDisplayParamsY;
            lock (_syncObject)
            {
                if (_viewModel == vm)
                {
                    _viewModel = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Raises the DisplayParamsChanged event.
        /// </summary>
        /// <param name="displayParams">The PanDisplayParams to send with the DisplayParamsChanged event.</param>
        private void OnDisplayParamsChanged(PanDisplayParams displayParams)
        {
            DisplayParamsChanged?.Invoke(this, new PanDisplayParamsEventArgs {Params = displayParams});
        }
    }
}
