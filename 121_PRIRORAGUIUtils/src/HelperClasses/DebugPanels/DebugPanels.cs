/*
 * Drop-in replacements for the WPF Grid, Canvas and StackPanel that time each layout pass. Every
 * MeasureOverride and ArrangeOverride records Environment.TickCount and lets the base panel do the
 * real work. It then writes the elapsed milliseconds and the element's Name to a per-class
 * SeverityTraceSource at Information level, and returns the base result unchanged.
 */
using System;
using System.Diagnostics;
using System.Windows;
using PRIRORA.Severity;
using System.Diagnostics.Contracts;

namespace PRIRORA.GUIUtils.HelperClasses.DebugPanels
{
    // ReSharper disable once InconsistentNaming

    /// <summary>
    /// Instrumented version of Grid that reports time taken by measure and arrange passes.
    /// </summary>
    public class Grid : System.Windows.Controls.Grid
    {
        /// <summary>
        /// Static, so every instrumented Grid writes to one shared source named "DebugGrid".
        /// </summary>
        private static readonly SeverityTraceSource _traceLog = new SeverityTraceSource("DebugGrid", SourceLevels.Information);

        protected override Size MeasureOverride(Size constraint)
        {
            // TickCount has a resolution of roughly 10 to 16 ms, so short passes often report 0ms;
            // subtracting two int tick values still gives the right span across wraparound.
            int beginTime = Environment.TickCount;
            // The span includes measuring every child, so nested instrumented panels report
            // overlapping totals.
            Size size = base.MeasureOverride(constraint);

            // Name is empty for panels without an x:Name, which gives '' in the message.
            _traceLog.TraceEvent(TraceEventType.Information, 0, $"MeasureOverride on Grid '{Name}' took {(Environment.TickCount - beginTime)}ms");

            return size;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            int beginTime = Environment.TickCount;
            // Includes arranging all child elements, not only the grid's own column and row work.
            Size size = base.ArrangeOverride(arrangeSize);

            _traceLog.TraceEvent(TraceEventType.Information, 0, $"ArrangeOverride on Grid '{Name}' took {(Environment.TickCount - beginTime)}ms");

            return size;
        }
    }

    /// <summary>
    /// Instrumented version of Canvas that reports time taken by measure and arrange passes.
    /// </summary>
    public class Canvas : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// A separate source, "DebugCanvas", lets canvas timings be filtered apart from grids and
        /// stack panels.
        /// </summary>
        private static readonly SeverityTraceSource _traceLog = new SeverityTraceSource("DebugCanvas", SourceLevels.Information);

        protected override Size MeasureOverride(Size constraint)
        {
            int beginTime = Environment.TickCount;
            // Canvas measures each child with unbounded size, so this time is almost entirely the
            // children's measure cost.
            Size size = base.MeasureOverride(constraint);

            _traceLog.TraceEvent(TraceEventType.Information, 0, $"MeasureOverride on Canvas '{Name}' took {(Environment.TickCount - beginTime)}ms");

            return size;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            int beginTime = Environment.TickCount;
            Size size = base.ArrangeOverride(arrangeSize);

            _traceLog.TraceEvent(TraceEventType.Information, 0, $"ArrangeOverride on Canvas '{Name}' took {(Environment.TickCount - beginTime)}ms");

            return size;
        }
    }

    /// <summary>
    /// Instrumented version of StackPanel that reports time taken by measure and arrange passes.
    /// </summary>
    public class StackPanel : System.Windows.Controls.StackPanel
    {
        /// <summary>
        /// The same pattern again, with its own "DebugStackPanel" source.
        /// </summary>
        private static readonly SeverityTraceSource _traceLog = new SeverityTraceSource("DebugStackPanel", SourceLevels.Information);

        protected override Size MeasureOverride(Size constraint)
        {
            int beginTime = Environment.TickCount;
            Size size = base.MeasureOverride(constraint);

            _traceLog.TraceEvent(TraceEventType.Information, 0, $"MeasureOverride on StackPanel '{Name}' took {(Environment.TickCount - beginTime)}ms");

            return size;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            int beginTime = Environment.TickCount;
            // As with the other panels, the arrange time includes every stacked child's arrange.
            Size size = base.ArrangeOverride(arrangeSize);

            _traceLog.TraceEvent(TraceEventType.Information, 0, $"ArrangeOverride on StackPanel '{Name}' took {(Environment.TickCount - beginTime)}ms");

            return size;
        }
    }
}
