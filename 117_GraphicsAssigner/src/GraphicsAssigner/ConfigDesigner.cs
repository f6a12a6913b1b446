using System;

namespace GraphicsAssigner
{
    public enum CurveTimeType
    {
        CURVE_TIME_TYPE_INVALID,
        CURVE_TIME_TYPE_SMPTE
    }

    /// <summary>
    /// Source of the curve time type, with an event raised when it changes.
    /// </summary>
    public interface ICurveTimeSource
    {
        // Gets the current curve time type
        CurveTimeType CurveTimeType { get; }

        // Raised when the curve time type changes
        event EventHandler CurveTimeTypeChanged;
    }
}
