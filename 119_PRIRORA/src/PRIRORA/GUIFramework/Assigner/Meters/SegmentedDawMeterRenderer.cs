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
    /// This is a DAW style segmented meter viewer
    /// </summary>
    public class SegmentedDawMeterRenderer : Control, IHandlesSegmentedDawMeterUpdates
    {
        /// <summary>
        /// The segment count is fixed for the life of the control; every later brush or state array
        /// must have exactly this length. Segment 0 sits at the top.
        /// </summary>
        public SegmentedDawMeterRenderer(int numMeterSegments)
        {

            // Aliased pixel mode is required to be able to see the 
            // meter bars update precisely
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // Initialize the number of segments 
            numSegments = numMeterSegments;

            // Create the array of Segments, with default parameters
            segments = new Segment[numSegments];
            for (int count = 0; count < numSegments; count++) {
                // Until UpdateSegmentBrushes runs, lit segments draw gray and unlit ones
                // transparent.
                segments[count] = new Segment(count, Brushes.Gray, Brushes.Transparent);
            }
        }

        #region "members"

        /// <summary>
        /// Define the severity trace object used for logging
        /// </summary>
        private static SeverityTraceSource trace = new SeverityTraceSource("SegmentedDawMeterRenderer");

        /// <summary>
        /// Height of the LED line that will be rendered. 
        /// </summary>
        private const double LineHeight = 1;

        /// <summary>
        /// Active number of segments
        /// </summary>
        private readonly int numSegments;

        /// <summary>
        /// Define the segments drawn by this meter
        /// </summary>
        private readonly Segment[] segments;

        /// <summary>
        /// Size of the rendering area
        /// </summary>
        private Size renderArea = new Size(0, 0);

        /// <summary>
        /// Define the thickness of the margin between segments on the meter
        /// </summary>
        private Thickness segmentMargin = new Thickness(1);

        #endregion "members"

        #region "IHandlesSegmentedDawMeterUpdates implementation"

        /// <summary>
        /// Updates the segment brushes.
        /// </summary>
        /// <param name="segmentBrushes">The segment brushes.</param>
        /// <param name="backgroundBrush">The background brush.</param>
        public void UpdateSegmentBrushes(
            Brush[] segmentBrushes,
            Brush backgroundBrush)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateSegmentBrushes(segmentBrushes, backgroundBrush);
                });
                return;
            }

            try {
                // A length mismatch is thrown and then caught just below, so the call only logs
                // and leaves all brushes unchanged.
                if (segmentBrushes.Length == this.numSegments) {
                    for (var count = 0; count < segmentBrushes.Length; count++) {
                        this.segments[count].OnBrush = segmentBrushes[count];
                        // A single background brush is shared by every unlit segment.
                        this.segments[count].OffBrush = backgroundBrush;
                    }
                    this.FlagRebuild();
                }
                else {
                    throw new InvalidOperationException(
                        "Brush array length must match the expected number of meter segments.");
                }
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateSegmentBrushes threw {ex}");
            }
        }

        /// <summary>
        /// Updates the segment LED states.
        /// </summary>
        /// <param name="segmentStates">The segment states.</param>
        public void UpdateSegmentLedStates(
            bool[] segmentStates)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateSegmentLedStates(segmentStates);
                });
                return;
            }

            try {
                // A length mismatch is rejected before any state changes, so the lit pattern is
                // never partly applied.
                if (segmentStates.Length == this.numSegments) {
                    for (var count = 0; count < this.segments.Length; count++) {
                        this.segments[count].IsOn = segmentStates[count];
                    }

                    // Only the lit flags change here, so geometry is not rebuilt and only a redraw
                    // is needed.
                    this.InvalidateVisual();
                }
                else {
                    throw new InvalidOperationException(
                        "Segment state array length must match the expected number of meter segments.");
                }
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateSegmentLedStates threw {ex}");
            }
        }

        /// <summary>
        /// Updates the segment spacing.
        /// </summary>
        /// <param name="thickness">The thickness.</param>
        public void UpdateSegmentMargin(
            Thickness thickness)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateSegmentMargin(thickness);
                });
                return;
            }

            try {
                this.segmentMargin = thickness;
                // The margin changes every segment rectangle, so geometry is recomputed rather
                // than just redrawn.
                this.FlagRebuild();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateSegmentSpacing threw {ex}");
            }
        }

        /// <summary>
        /// Updates the meter dimensions.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void UpdateMeterDimensions(
            double width,
            double height)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(() => {
                    this.UpdateMeterDimensions(width, height);
                });
                return;
            }

            try {
                // Negative or NaN sizes are ignored and the previous geometry is kept.
                if (height >= 0 && width >= 0) {
                    this.renderArea = new Size(width, height);
                    this.FlagRebuild();
                }
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"UpdateMeterDimensions threw {ex}");
            }
        }

        /// <summary>
        /// Recomputes the meter model
        /// </summary>
        private void FlagRebuild()
        {
            // Loop through the segments
            foreach (var segment in this.segments) {
                // Recompute rendering area for this rectangle
                this.ComputeSegmentGeometry(segment);
            }

            // The redraw happens after every rectangle is recomputed, so a frame never mixes old
            // and new geometry.
            this.InvalidateVisual();
        }

        /// <summary>
        /// Computes the segment geometry.
        /// </summary>
        /// <param name="segment">The segment.</param>
        private void ComputeSegmentGeometry(
            Segment segment)
        {
            // Don't do anything if the size is all zeroes (this is the starting value)
            if (this.renderArea == new Size(0, 0)) {
                // At zero size no rectangle is computed, which also avoids building layout from an
                // empty area; the segments keep their previous rectangles.
                return;
            }

            // This divides by the segment count, so a meter built with zero segments would give
            // NaN or infinite sizes. Here the loop never runs, because there are no segments.
            var segmentCount = this.segments.Length;

            // Get the width minus the margin on left and right side
            var width = this.renderArea.Width - this.segmentMargin.Left - this.segmentMargin.Right;

            // Height of each segment, is control height minus segment margins, divided by number of segements
            var heightOfSegment = (this.renderArea.Height - segmentCount * (this.segmentMargin.Top + this.segmentMargin.Bottom)) / segmentCount;

            // Top position of the segment, is the segment height times the index plus the top margin.
            var top = (this.renderArea.Height / segmentCount * segment.Index) + this.segmentMargin.Top;

            // Check for negatives in size
            if (heightOfSegment < 0) {
                // A negative height happens when the margins need more than the control height,
                // for example 10 segments with 1+1 margins in a 15-high area; such segments
                // collapse to zero height.
                heightOfSegment = 0;
            }

            if (width < 0) {
                width = 0;
            }

            // Create the size and position objects for the segment rectangle
            var size = new Size(width, heightOfSegment);
            // Each segment starts at a fixed pitch of height divided by count, offset by the top
            // margin. For example, at 100 high with 10 segments, segment 3 starts at y = 31 and is
            // 8 high.
            var position = new Point(this.segmentMargin.Left, top);

            // Set the rectangle for this segment
            segment.RenderRectangle = new Rect(position, size);
        }

        #endregion "IHandlesSegmentedDawMeterUpdates implementation"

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
            // Loop through the segments
            foreach (var segment in this.segments) {
                // Draw this segment rectangle in the appropriate brush
                dc.DrawRectangle(segment.ActiveBrush, null, segment.RenderRectangle);
            }
        }

        /// <summary>
        /// Definition for the Segment internal object that comprises a segmented meter bar
        /// </summary>
        private class Segment
        {
            /// <summary>
            /// The index of this segment
            /// </summary>
            private readonly int index;

            /// <summary>
            /// The rendering rectangle for the segment
            /// </summary>
            private Rect renderRectangle;

            /// <summary>
            /// Defines the M on brush
            /// </summary>
            private Brush onBrush;

            /// <summary>
            /// Defines the M off brush
            /// </summary>
            private Brush offBrush;

            /// <summary>
            /// Whether the segment is lit
            /// </summary>
            private bool isOn;

            /// <summary>
            /// Initializes a new instance of the <see cref="Segment" /> class.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <param name="onBrush">The on brush.</param>
            /// <param name="offBrush">The off brush.</param>
            public Segment(
                int index,
                Brush onBrush,
                Brush offBrush)
            {
                this.index = index;
                this.OnBrush = onBrush;
                this.OffBrush = offBrush;
                this.RenderRectangle = new Rect(new Size(0, 0));
            }

            /// <summary>
            /// Gets the index.
            /// </summary>
            /// <value>The index.</value>
            public int Index
                => this.index;

            /// <summary>
            /// Gets or sets the rectangle.
            /// </summary>
            /// <value>The rectangle.</value>
            public Rect RenderRectangle {
                // The rectangle is set by ComputeSegmentGeometry and stays empty until the first
                // non-zero size arrives.
                get => this.renderRectangle;
                set => this.renderRectangle = value;
            }

            /// <summary>
            /// Gets or sets the M on brush.
            /// </summary>
            /// <value>The M on brush.</value>
            public Brush OnBrush {
                get => this.onBrush;
                set => this.onBrush = value;
            }

            /// <summary>
            /// Gets or sets the M off brush.
            /// </summary>
            /// <value>The M off brush.</value>
            public Brush OffBrush {
                get => this.offBrush;
                set => this.offBrush = value;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="Segment" /> is on.
            /// </summary>
            /// <value><c>true</c> if on; otherwise, <c>false</c>.</value>
            public bool IsOn {
                get => this.isOn;
                set => this.isOn = value;
            }

            /// <summary>
            /// Gets the active Segment brush.
            /// </summary>
            /// <value>The active Segment brush.</value>
            public Brush ActiveBrush
                => !this.IsOn ? this.OffBrush : this.OnBrush;
        }
        #endregion "meter functions"
    }
}
