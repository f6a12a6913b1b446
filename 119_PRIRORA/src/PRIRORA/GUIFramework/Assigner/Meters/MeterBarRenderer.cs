using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;

namespace PRIRORA.GUIFramework.Assigner.Meters {
    /// <summary>
    /// This is a level meter bar viewer that masks the unlit part of the bar
    /// </summary>
    public class MeterBarRenderer : Control, IHandlesMeterBarUpdates
    {
        /// <summary>
        /// Set up the meterbar display
        /// </summary>
        /// <param name="direction">The direction the meter will grow from</param>
        public MeterBarRenderer(
            MaskDrawDirection direction)
        {
            // The mask and background both start black, so until brushes are set the bar draws as
            // a plain black block whatever the level.
            this.drawDirection = direction;
            this.maskBrush = defaultBrush;
            base.Background = defaultBrush;

            // Aliased pixel mode is required to be able to see the 
            // meter bars update precisely
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        #region "members"
        /// <summary>
        /// The trace source used for logging
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MeterBarRenderer");

        /// <summary>
        /// The default brush
        /// </summary>
        private static readonly Brush defaultBrush = Brushes.Black;

        /// <summary>
        /// Bar Mask brush
        /// </summary>
        private Brush maskBrush;

        /// <summary>
        /// The drawing direction of this meter bar
        /// </summary>
        private MaskDrawDirection drawDirection;

        /// <summary>
        /// Our rendering area
        /// </summary>
        private Size meterSize;

        /// <summary>
        /// The meter bar mask level
        /// </summary>
        private double maskLevel;
        #endregion "members"

        #region "IHandlesMeterBarUpdates implementation"

        /// <summary>
        /// Updates the meter bar level.
        /// </summary>
        /// <param name="newlevel">The newlevel.</param>
        public void UpdateMeterBarLevel(
            double newlevel)
        {
            if (!this.Dispatcher.CheckAccess()) {
                // Level updates from other threads are re-posted to the control's dispatcher and
                // the method returns; the value is applied later, in posting order.
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateMeterBarLevel(newlevel);
                });
                return;
            }

            try {
                // The level is in the same units as the meter size along the draw direction. For
                // example, on a 100-wide left-to-right bar, a level of 30 leaves a 70-wide mask.
                this.maskLevel = newlevel;
                this.InvalidateVisual();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateMeterBarLevel: threw {ex}");
            }
        }

        /// <summary>
        /// Updates the meter bar draw direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        public void UpdateDrawDirection(
            MaskDrawDirection direction)
        {
            // Unlike the other updates this has no dispatcher check, so it must be called on the
            // UI thread.
            this.drawDirection = direction;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Updates the meter bar dimensions.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void UpdateMeterBarDimensions(
            double width,
            double height)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateMeterBarDimensions(width, height);
                });
                return;
            }

            try {
                // The negated comparisons also reject NaN, since any comparison with NaN is false;
                // such sizes leave the old dimensions in place.
                if (!(height >= 0) || !(width >= 0)) {
                    return;
                }

                this.meterSize = new Size(width, height);
                this.InvalidateVisual();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateMeterBarDimensions: threw {ex}");
            }
        }

        /// <summary>
        /// Updates the bar mask brush.
        /// </summary>
        /// <param name="maskBrush">The mask brush.</param>
        public void UpdateBarMaskBrush(
            Brush maskBrush)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateBarMaskBrush(maskBrush);
                });
                return;
            }

            try {
                // Frozen brushes are used so a brush made on another thread can be drawn by this
                // control; GetAsFrozen copies rather than freezing the caller's instance.
                if (!maskBrush.IsFrozen) {
                    maskBrush = (Brush)maskBrush.GetAsFrozen();
                }

                this.maskBrush = maskBrush;
                this.InvalidateVisual();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateBarMaskBrush: threw {ex}");
            }
        }

        /// <summary>
        /// Updates the meter bar BGND brush.
        /// </summary>
        /// <param name="newBrush">The new brush.</param>
        public void UpdateBarBgndBrush(
            Brush newBrush)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateBarBgndBrush(newBrush);
                });
                return;
            }

            try {
                if (!newBrush.IsFrozen) {
                    newBrush = (Brush)newBrush.GetAsFrozen();
                }

                // Setting Background, a dependency property, also invalidates rendering; the
                // explicit InvalidateVisual is kept for symmetry with the other updates.
                this.Background = newBrush;
                this.InvalidateVisual();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateBarMaskBrush: threw {ex}");
            }
        }
        #endregion "IHandlesMeterBarUpdates implementation"

        #region "meter functions"

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system.
        /// The rendering instructions for this element are not used directly when this method is invoked, and
        /// are instead preserved for later asynchronous use by layout and drawing.
        /// </summary>
        /// <param name="dc">The drawing instructions for a specific element. This context is provided to the layout system.</param>
        protected override void OnRender(
            DrawingContext dc)
        {
            // render the background brush across the entire region
            dc.DrawRectangle(
                this.Background,
                null,
                new Rect(this.meterSize));

            // render the mask across the appropriate region
            dc.DrawRectangle(
                this.maskBrush,
                null,
                this.GetMaskRect());
        }

        /// <summary>
        /// Gets the region to be masked.
        /// </summary>
        /// <returns>Rect.</returns>
        private Rect GetMaskRect()
        {
            // get a local copy of the bounds
            var maskSize = new Size(this.meterSize.Width, this.meterSize.Height);

            if (this.drawDirection == MaskDrawDirection.LeftToRight ||
                this.drawDirection == MaskDrawDirection.RightToLeft) {
                // The mask covers the unlit remainder: meter extent minus level, clamped at zero
                // so a level above full size gives an empty mask rather than a negative one.
                var width = maskSize.Width - this.maskLevel;
                maskSize.Width = width >= 0 ? width : 0;
            }
            else {
                var height = maskSize.Height - this.maskLevel;
                maskSize.Height = height >= 0 ? height : 0;
            }

            // calculate the top left position of the region to be masked
            var top = this.drawDirection == MaskDrawDirection.BottomToTop
                ? this.meterSize.Height - maskSize.Height
                : 0;

            // For growth from the right or bottom the mask is pinned to the far edge. For example,
            // on a 100-high bottom-to-top bar at level 30 the mask is 70 high, so top is 100 - 70
            // = 30.
            var left = this.drawDirection == MaskDrawDirection.RightToLeft
                ? this.meterSize.Width - maskSize.Width
                : 0;

            // With left-to-right and top-to-bottom both offsets stay 0, so the mask starts at the
            // origin.
            return new Rect(
                new Point(left, top),
                maskSize);
        }
        #endregion "meter functions"
    }
}
