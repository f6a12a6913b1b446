using System;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    /// <summary>
    /// Enum of frame rates
    /// </summary>
    [Flags]
    public enum eFrameRate 
    {
        /// <summary>
        /// No frame rate known (the ipMIDI timecode port before its first frame)
        /// </summary>
        FrameRateUnknown=0,

        /// <summary>
        /// 24fps non drop frame
        /// </summary>
        FPS24=0x0001,
        /// <summary>
        /// 25fps non drop frame
        /// </summary>
        FPS25=0x0002,
        /// <summary>
        /// 30fps non drop frame
        /// </summary>
        FPS30=0x0004,

        /// <summary>
        /// 24fps drop frame
        /// </summary>
        FPS24df=0x0008,
        /// <summary>
        /// 25fps drop frame
        /// </summary>
        FPS25df=0x0010,
        /// <summary>
        /// 30fps drop frame
        /// </summary>
        FPS30df=0x0020,

        /// <summary>
        /// 29.97fps, 23.976fps and 23.98fps: the sync card's internal rates
        /// </summary>
        FPS2997=0x0040,
        FPS23976=0x0080,
        FPS2398=0x0100

    }

    public static class eFrameRateHelper
    {
        /// <summary>
        /// Default framerate
        /// </summary>
        public const eFrameRate Default = eFrameRate.FPS25;

        /// <summary>
        /// Checks to see if frame rate enum has a single value.
        /// </summary>
        /// <param name="frameRate">eFrameRate enum</param>
        /// <returns>True if enum has a single frame rate</returns>
        public static bool HasSingleValue(this eFrameRate frameRate)
        {
            // Clears the lowest set bit; zero remains only if one bit, or none, was set, so the
            // value 0 also counts as single.
            return (frameRate & (frameRate - 1)) == 0;
        }

        /// <summary>
        /// Checks to see if frame rate enum has the requested value.
        /// </summary>
        /// <param name="frameRate">eFrameRate enum</param>
        /// <param name="requestedValue">eFrameRate enum holding a single value to check against</param>
        /// <returns>True if enum has the requested value</returns>
        public static bool HasValue(this eFrameRate frameRate, eFrameRate requestedValue)
        {
            // True only if every bit of requestedValue is present, so a combined request needs all
            // its rates.
            return (requestedValue & frameRate) == requestedValue;
        }
    }
}
