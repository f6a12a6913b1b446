using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Converts pan parameters to graph parameters for the UpMixer Pan display.
    /// </summary>
    public class UpMixerGraphParamsConverter
    {
        private const double alpha = 1e-3;

        private const double minDim = 0;
        private readonly PanDisplayParams panDisplayParams = new PanDisplayParams();
        private RealAssignerControlViewModel panVm;
        private double width, height;
        private readonly object dimLock = new object();
        private int tlW;
        private const double defaultWidth = 10;
        private RealAssignerControlViewModel dimensionsVm;
        public EventHandler DisplayParamsChanged;

        #region Dimensions Handling

        public void SetMaxWidthAndHeight(double maxWidth, double maxHeight)
        {
            // The handlers called below take the same lock again. This works because Monitor locks
            // are re-entrant on the same thread.
            lock (dimLock)
            {
                width = maxWidth;
                height = maxHeight;
                // The marker thickness is 5% of the display height, floored, with a minimum of 3.
                // For example, a height of 100 gives 5, and a height of 40 gives 2, which is
                // raised to 3.
                tlW = (int)Math.Floor(0.05 * height);
                if (tlW < 3)
                    tlW = 3; // set minimum height for tiny displays
                // Both recalculations run once panVm is set, so dimensionsVm must already be
                // assigned by then or HandleDimensionsEvents will dereference null.
                if (panVm != null)
                {
                    // Graph parameters need to be recalculated if the width and height change.
                    HandlePanEvents(this, EventArgs.Empty);
                    HandleDimensionsEvents(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Pan Handling

        private void HandlePanEvents(object sender, EventArgs e)
        {
            lock (dimLock)
            {
                // The marker is skipped until the display is at least one marker thickness (at
                // least 3) in both directions.
                if (width < tlW || height < tlW)
                    return; // prevents layout not being calculated because of initial width and height being 0

                // Y offset / height
                panDisplayParams.Height = tlW;
                double max = panVm.Value.Maximum;
                // If the marker already fills the height, or Maximum is zero, the offset stays 0.
                // This also prevents a division by zero below.
                if (Math.Abs(panDisplayParams.Height - height) > alpha && max != minDim)
                {
                    var value = panVm.InputValid == InputValidity.InputValid ? panVm.Value.InputValue : 0.5;
                    // For example, with height 100, tlW 5, max 10 and value 5, the offset is 5 ×
                    // 95 / 10 = 47.5.
                    var yOffset = value * (height - tlW) / max;

                    // prevents clipping
                    if (yOffset < 0) yOffset = 0;
                    else if (yOffset + panDisplayParams.Height > height)
                        yOffset = height - panDisplayParams.Height;

                    panDisplayParams.YOffset = yOffset;
                }
                else panDisplayParams.YOffset = 0;
                LoadPanParams(panDisplayParams);
            }
        }

        private void HandleDimensionsEvents(object sender, EventArgs e)
        {
            lock (dimLock)
            {
                if (width < tlW || height < tlW)
                    return; // prevents layout not being calculated because of initial width and height being 0


                // Invalid output makes divergence 0, so the marker spans the full width.
                var divergence = defaultWidth - (dimensionsVm.OutputValid != OutputValidity.OutputValid ? defaultWidth : Math.Abs(dimensionsVm.Value.ControlPosition));
                panDisplayParams.Inverted = false;
                // This reduces to |ControlPosition| × (width − tlW) / 10 + tlW. For example, with
                // width 200, tlW 5 and position 5, the width is 5 × 195 / 10 + 5 = 102.5.
                panDisplayParams.Width = Math.Abs(defaultWidth - divergence) * (width - tlW) / defaultWidth + tlW;
                panDisplayParams.HorizontalLimit = dimensionsVm.InputValid == InputValidity.InputValid
                    ? (panDisplayParams.Width - tlW) / 2
                    : 0;
                if (Math.Abs(panDisplayParams.Width - width) > alpha && defaultWidth != minDim)
                {
                    // value = 0 => mid point between left edge and middle = P(left edge) = 0.5 * (width - tlW)/2 
                    // value = 10 => mid point between middle and right edge = P(left edge) = 0.5 * width + 0.5 * (width - tlW)/2 = 0.5 * (width + (width - tlW)/2)
                    // Therefore P is interpolated as follows :
                    double xOffsetInterp = Math.Abs(defaultWidth) * (width - tlW) / (2 * defaultWidth) + tlW / 2.0;
                    // reflect along y axis
                    xOffsetInterp = width - xOffsetInterp;

                    // reposition to centre
                    xOffsetInterp -= panDisplayParams.Width / 2;

                    // Prevent clipping
                    if (xOffsetInterp < 0)
                        xOffsetInterp = 0;
                    else if (xOffsetInterp + panDisplayParams.Width > width)
                        xOffsetInterp = width - panDisplayParams.Width;
                    panDisplayParams.XOffset = xOffsetInterp;
                }
                else panDisplayParams.XOffset = 0;
                LoadPanParams(panDisplayParams);
            }
        }

        public void AddBiasVmlHandlers(RealAssignerControlViewModel vm)
        {
            panVm = vm;
            vm.Value.MaximumChanged += HandlePanEvents;
            vm.Value.InputValueChanged += HandlePanEvents;
            vm.InputValidityChanged += HandlePanEvents;
            vm.Value.ValueChanged += HandlePanEvents;
        }

        public void AddDivergenceVmlHandlers(RealAssignerControlViewModel vm)
        {
            dimensionsVm = vm;
            vm.Value.MaximumChanged += HandleDimensionsEvents;
            vm.Value.InputValueChanged += HandleDimensionsEvents;
            vm.InputValidityChanged += HandleDimensionsEvents;
            vm.Value.ValueChanged += HandleDimensionsEvents;
        }

        private void LoadPanParams(PanDisplayParams pp)
        {
            // Fire the corrected graph params
            var tmp = DisplayParamsChanged;
            // Every event carries the same shared panDisplayParams instance, so later updates
            // mutate the object that listeners already hold.
            tmp?.Invoke(this, new PanDisplayParamsEventArgs { Params = pp });
        }

        #endregion
    }
}
