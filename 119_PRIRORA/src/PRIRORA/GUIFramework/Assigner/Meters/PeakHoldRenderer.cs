using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;

namespace PRIRORA.GUIFramework.Assigner.Meters {
    /// <summary>
    /// This class is responsible for rendering the peak hold indicator on a meter bar
    /// </summary>
    public class PeakHoldRenderer : Control, IHandlesMeterPeakHoldUpdates
    {
        /// <summary>
        /// Default initializer for the instance
        /// </summary>
        public PeakHoldRenderer()
        {
            // Aliased pixel mode is required to be able to see the 
            // meter bars update precisely
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        #region "members"
        /// <summary>
        /// Define the severity trace object used for logging
        /// </summary>
        private static SeverityTraceSource trace = new SeverityTraceSource("PeakHoldRenderer");

        /// <summary>
        /// Height of the LED line that will be rendered. 
        /// </summary>
        private const double LineHeight = 1;

        /// <summary>
        /// Line Brush
        /// </summary>
        private Brush lineBrush = Brushes.White;

        /// <summary>
        /// Size of the rendering area
        /// </summary>
        private Size renderArea = new Size(0, 0);

        /// <summary>
        /// Level of the peak hold indicator to be rendered on the meter bar 
        /// </summary>
        private double peakLevel;

        #endregion "members"

        #region "IHandlesMeterPeakHoldUpdates implementation"
        /// <summary>
        /// Updates the peak hold level.
        /// </summary>
        /// <param name="peakHoldLevel">The peak hold level.</param>
        public void UpdatePeakHoldLevel(
            double peakHoldLevel)
        {
            // Peak updates from other threads are posted to the UI dispatcher and applied later in
            // order.
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdatePeakHoldLevel(peakHoldLevel);
                });
                return;
            }

            try {
                // The peak level is measured upward from the bottom of the render area. It is not
                // clamped, so values above the height or below zero place the line outside the
                // area.
                this.peakLevel = peakHoldLevel;
                this.InvalidateVisual();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdatePeakHoldLevel threw {ex}");
            }
        }

        /// <summary>
        /// Updates the peak hold dimensions.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void UpdatePeakHoldDimensions(
            double width,
            double height)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdatePeakHoldDimensions(width, height);
                });
                return;
            }

            try {
                // Negative and NaN sizes fail this test and are ignored, keeping the previous
                // area.
                if (height >= 0 && width >= 0) {
                    this.renderArea = new Size(width, height);
                    this.InvalidateVisual();
                }
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdatePeakHoldDimensions threw {ex}");
            }
        }

        /// <summary>
        /// Updates the peak hold line brush.
        /// </summary>
        /// <param name="brush">The brush.</param>
        public void UpdatePeakHoldLineBrush(
            Brush brush)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdatePeakHoldLineBrush(brush);
                });
                return;
            }

            try {
                // This brush is stored as given without freezing, so one created on another thread
                // cannot be drawn by this control.
                this.lineBrush = brush;
                this.InvalidateVisual();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdatePeakHoldLineBrush threw {ex}");
            }
        }
        #endregion "IHandlesMeterPeakHoldUpdates implementation"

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
            // Y grows downward, so the line's top is height minus level. For example, with height
            // 100 and peak 30 the one-pixel line is drawn at y = 70.
            var point = new Point(0, this.renderArea.Height - this.peakLevel);
            dc.DrawRectangle(this.lineBrush, null, new Rect(point, new Size(this.renderArea.Width, LineHeight)));
        }
        #endregion "meter functions"
    }
}
