/*
 * Maps I/O and component indices to mono channel numbers and builds display names for stereo
 * pairs, with channels counted from 1 in pairs of two.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    public static class RensaviaAudioHelpers
    {
        public static IEnumerable<ushort> NumbersInPair => Enumerable.Range(1, 2).Select(number => (ushort)number);

        public static ushort GetMonoChannelNumber(Io ioDomain, Component componentDomain)
        {
            // Each I/O holds two channels, so I/O index 3 with component index 2 gives (3 - 1) * 2
            // + 2 = 6.
            return (ushort)(((ioDomain.Index - 1) * 2) + componentDomain.Index);
        }

        public static string ConvertPairNumberToName(uint pairNumber)
        {
            // Pair 2 gives firstChannel 2, so the name is "3/4".
            var firstChannel = (pairNumber - 1) * 2;
            return $"{firstChannel + 1}/{firstChannel + 2}";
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
                    // Only 1 (left) and 2 (right) are valid positions in a pair.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
