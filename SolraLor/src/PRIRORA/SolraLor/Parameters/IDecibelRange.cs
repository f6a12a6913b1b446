namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// The limits, in decibels, of a gain, and the event raised when they move.
    /// </summary>
    public interface IDecibelRange
    {
        double LowerLimitDecibels { get; }

        double UpperLimitDecibels { get; }

        event System.EventHandler RangeChanged;
    }
}
