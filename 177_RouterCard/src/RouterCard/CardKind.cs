/*
 * Declares card kinds: the first fourteen members take implicit values 0 through 13, the rest
 * explicit ones.
 */
namespace RouterCard
{
    enum CardKind
    {
        Kind0,
        Kind1,
        Kind2,
        Kind3,
        Kind4,
        Kind5,
        Kind6,
        Kind7,
        Kind8,
        Kind9,
        Kind10,
        Kind11,
        Kind12,
        Kind13,
        /// <summary>
        /// From here values are explicit and sparse, so numbering skips 14 through 19.
        /// </summary>
        Kind20 = 20,
        Kind30 = 30,
        Kind95 = 95,
        Kind110 = 110,
        Kind189 = 189,
        Kind190 = 190,
        Kind510 = 510,
        Kind830 = 830,
    }
}
