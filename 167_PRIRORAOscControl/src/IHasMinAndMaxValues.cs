/*
 * Declares a generic read-only pair of lower and upper bounds.
 */
namespace PRIRORA.OscControl
{
    interface IHasMinAndMaxValues<T>
    {
        /// <summary>
        /// Min may exceed Max, which FloatParameterSettings treats as a reversed range.
        /// </summary>
        T Min { get; }

        T Max { get; }
    }
}
