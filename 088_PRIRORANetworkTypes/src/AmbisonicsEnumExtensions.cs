/*
 * Extension methods that answer questions about ambisonics enum values by comparing them against
 * fixed members, so each member list is kept in one place.
 */
namespace PRIRORA.NetworkTypes
{
    public static class AmbisonicsEnumExtensions
    {
        public static bool IsThreeDimensional(this AmbisonicsBinauralVirtualSpeakerArray spkArray)
        {
            return spkArray == AmbisonicsBinauralVirtualSpeakerArray.ThreeDimRegular6 ||
                   spkArray == AmbisonicsBinauralVirtualSpeakerArray.ThreeDimRegular8 ||
                   spkArray == AmbisonicsBinauralVirtualSpeakerArray.ThreeDimRegular12;
        }

        public static int ToIntOrder(this AmbisonicsOrder order)
        {
            // Only First maps to 1; every other value, including one cast from an undefined
            // number, maps to 2.
            return order == AmbisonicsOrder.First ? 1 : 2;
        }

        public static bool HasCentreChannel(this AmbisonicsDecoderMultiSpeakerFormat format)
        {
            // Having a centre channel is the default answer: only Standard40 and Standard404
            // return false.
            return format != AmbisonicsDecoderMultiSpeakerFormat.Standard40 &&
                   format != AmbisonicsDecoderMultiSpeakerFormat.Standard404;
        }

        public static bool IsBFormat(this AmbisonicsTranscoderInputFormat format)
        {
            return format == AmbisonicsTranscoderInputFormat.BFormatAmbiX ||
                   format == AmbisonicsTranscoderInputFormat.BFormatFuMa;
        }
    }
}
