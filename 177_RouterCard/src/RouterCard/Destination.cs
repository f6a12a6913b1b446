/*
 * Lists destination codes as an enum whose member names repeat their integer values, dense from 0
 * to 13, then sparse up to 830.
 */
namespace RouterCard
{
    internal enum Destination
    {
        Destination0 = 0,
        Destination1 = 1,
        Destination2 = 2,
        Destination3 = 3,
        Destination4 = 4,
        Destination5 = 5,
        Destination6 = 6,
        Destination7 = 7,
        Destination8 = 8,
        Destination9 = 9,
        Destination10 = 10,
        Destination11 = 11,
        Destination12 = 12,
        Destination13 = 13,
        /// <summary>
        /// Values skip from 13 to 20, so casting an int such as 14 gives an unnamed value rather
        /// than an error.
        /// </summary>
        Destination20 = 20,
        Destination30 = 30,
        Destination95 = 95,
        Destination110 = 110,
        Destination189 = 189,
        Destination190 = 190,
        Destination510 = 510,
        Destination830 = 830
    }
}
