/*
 * Speaker layouts a binaural renderer accepts as input, numbered 0 to 7, from 4-channel horizontal
 * up to 7.1.4.
 */
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.AudioEngineLib
{
    [SuppressMessage("ReSharper","MemberCanBePrivate.Global")]
    public enum BinauralRendererInputFormat
    {
        Standard40 = 0, // 4-ch horizontal only
        Standard404 = 1, // 4-ch horizontal and height
        Standard51 = 2,
        Standard512 = 3,
        Standard514 = 4,
        Standard71 = 5, // 7.1
        Standard712 = 6, // 7.1.2
        Standard714 = 7, // 7.1.4
    }
}
