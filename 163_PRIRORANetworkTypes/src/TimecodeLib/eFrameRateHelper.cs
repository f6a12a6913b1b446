/*
 * Holds the default frame rate and bit-flag tests on eFrameRate values.
 */
namespace PRIRORA.NetworkTypes.TimecodeLib
{
    #region Enumerators

    public static class eFrameRateHelper
    {
        public const eFrameRate Default = eFrameRate.FPS25;

        /// <summary>
        /// Subtraction binds tighter than &amp;, so this clears the lowest set bit: 8 gives 8 &amp;
        /// 7 = 0 (true), 12 gives 12 &amp; 11 = 8 (false), and 0 also returns true.
        /// </summary>
        public static bool HasSingleValue(this eFrameRate frameRate) { return ((int) frameRate & (int) frameRate - 1) == 0; }
        /// <summary>
        /// True only when every bit of requestedValue is also set in frameRate.
        /// </summary>
        public static bool HasValue(this eFrameRate frameRate, eFrameRate requestedValue) { return (requestedValue & frameRate) == requestedValue; }
    }

	#endregion
}
