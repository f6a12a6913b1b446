/*
 * Encoder background marking bitmaps, with Unknown as the default 0.
 */
namespace PRIRORA.NetworkTypes.Enums.AvaloniaBitmapFunctionPurposes
{
    public enum EncoderBackgroundMarkings
    {
            Unknown,
            EncoderMarker80px10HzLine,
            EncoderMarker80pxDot,
        }
}
