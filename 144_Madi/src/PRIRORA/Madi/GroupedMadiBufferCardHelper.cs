/*
 * Maps MADI buffer cards, which are paired two per group, to a group number, a host letter and a
 * grouped port index. In a pair, the ports of the second card follow the four ports of the first.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Madi
{
    public class GroupedMadiBufferCardHelper
    {
        public const int MadiCardsPerGroup = 2;

        public static int PerMadiCardToGroupCardNumber(int cardRegular)
        {
            PriroraAssert.Assert(AssignerRegularityHelper.IsRegularValid(AssignerRegularity.PerMadiCard, cardRegular),
                string.Format("AssignerRegularity.PerMadiCard.RegularIsValid({0})", cardRegular));
            // Integer division pairs the regulars. Regulars 1 and 2 give group 1, and regulars 3
            // and 4 give group 2.
            return (cardRegular + 1) / MadiCardsPerGroup;
        }

        public static string GetHostName(int madiCardRegular)
        {
            // Only groups 1 and 2 have a letter. Any other value yields an empty name.
            switch(madiCardRegular)
            {
                case 1:
                    return "A";
                case 2:
                    return "B";
            }
            return string.Empty;
        }

        public static int GetGroupedPortIndex(int cardIndex, int portIndex)
        {
            // Odd card indices are the second card of a pair. Their ports 0–3 become 4–7.
            if((cardIndex + 1) % MadiCardsPerGroup == 0)
            {
                return portIndex + MadiBufferCardDriver.MaxPortsPerMadiBufferCard;
            }
            return portIndex;
        }
    }
}
