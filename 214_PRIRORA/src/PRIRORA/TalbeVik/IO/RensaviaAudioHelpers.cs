/*
 * Static helpers that translate between 1-based stereo pair numbers, the number 1 or 2 within a
 * pair, flat mono channel numbers, and Left/Right labels. Within a pair, 1 is the left side and 2
 * the right. Odd mono channel numbers count as Left and even ones as Right. Pair d with component
 * 1 gives 2d-1, which is odd, and component 2 gives 2d, which is even, so the pair view and the
 * parity view agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.IO
{
    public static class RensaviaAudioHelpers
    {
        public enum RensaviaChannel
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// Yields 1 and then 2, the only in-pair numbers ConvertNumberInPairToName accepts.
        /// </summary>
        public static IEnumerable<ushort> NumbersInPair => Enumerable.Range(1, 2).Select(number => (ushort)number);

        /// <summary>
        /// Pair indices start at 1: pair 3 with component 2 gives (3-1)*2+2 = 6, and with component
        /// 1 gives 5.
        /// </summary>
        public static ushort GetMonoChannelNumber(ushort ioDomainIndex, ushort componentIndex) => (ushort)((ioDomainIndex - 1) * 2 + componentIndex);

        public static string ConvertPairNumberToName(uint pairNumber)
        {
            PriroraAssert.Assert(pairNumber != 0);
            // Pair 3: first becomes 4 and second 6, then first is raised to 5, giving "5/6"; pair
            // 1 gives "1/2".
            var firstValue = (pairNumber - 1) * 2;
            var secondValue = firstValue + 2;
            firstValue++;
            return $"{firstValue}/{secondValue}";
        }

        public static string ConvertNumberInPairToName(ushort numberInPair)
        {
            switch (numberInPair)
            {
                case 1:
                    return "L";

                case 2:
                    return "R";

                default:
                    throw new ArgumentOutOfRangeException(nameof(numberInPair));
            }
        }

        public static RensaviaChannel GetRensaviaChannelByParity(int channelNumber)
        {
            // In C# a negative odd number gives -1 here, so it matches neither case and returns
            // None.
            switch (channelNumber % 2)
            {
                case 0:
                    return RensaviaChannel.Right;

                case 1:
                    return RensaviaChannel.Left;
            }

            return RensaviaChannel.None;
        }

        public static string GetRensaviaChannelLabel(RensaviaChannel rensaviaChannel)
        {
            PriroraAssert.Assert(rensaviaChannel != RensaviaChannel.None);
            switch (rensaviaChannel)
            {
                case RensaviaChannel.Left:
                    return "Left";

                case RensaviaChannel.Right:
                    return "Right";

                default:
                    // Reached only if the assertion above lets None through, and then yields an
                    // empty label.
                    return string.Empty;
            }
        }

        public static string GetRensaviaChannelShortLabel(RensaviaChannel rensaviaChannel)
        {
            PriroraAssert.Assert(rensaviaChannel != RensaviaChannel.None);
            switch (rensaviaChannel)
            {
                case RensaviaChannel.Left:
                    return "L";

                case RensaviaChannel.Right:
                    return "R";

                default:
                    return string.Empty;
            }
        }
    }
}
