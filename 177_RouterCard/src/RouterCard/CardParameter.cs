/*
 * Lists the Router Card's parameter identifiers as enum members, each valued with the number in
 * its own name.
 */
namespace RouterCard
{
    /// <summary>
    /// Numbered parameter identifiers of the Router Card.
    /// </summary>
    internal enum CardParameter
    {
        Parameter0 = 0,
        Parameter1 = 1,
        Parameter2 = 2,
        Parameter3 = 3,
        Parameter4 = 4,
        Parameter5 = 5,
        Parameter6 = 6,
        Parameter7 = 7,
        Parameter8 = 8,
        Parameter9 = 9,
        Parameter10 = 10,
        Parameter11 = 11,
        Parameter12 = 12,
        Parameter13 = 13,
        /// <summary>
        /// The values skip from 13 to 20 and then widen further, so casts to int keep each
        /// identifier but the members do not form a contiguous range.
        /// </summary>
        Parameter20 = 20,
        Parameter30 = 30,
        Parameter95 = 95,
        Parameter110 = 110,
        Parameter189 = 189,
        Parameter190 = 190,
        Parameter510 = 510,
        Parameter830 = 830,
    }
}
