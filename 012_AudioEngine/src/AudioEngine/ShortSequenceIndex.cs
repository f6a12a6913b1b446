/*
 * Named indices 0 through 9 plus 15; the values 10 to 14 have no member.
 */
namespace AudioEngine
{
    internal enum ShortSequenceIndex
    {
        Index0 = 0,
        Index1 = 1,
        Index2 = 2,
        Index3 = 3,
        Index4 = 4,
        Index5 = 5,
        Index6 = 6,
        Index7 = 7,
        Index8 = 8,
        Index9 = 9,
        Index15 = 15,
    }
}
