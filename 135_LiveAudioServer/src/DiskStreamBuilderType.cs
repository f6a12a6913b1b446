/*
 * Builds combined assigner functions from pairs of device parameters. The static constructor fills
 * two read-only tables: a family-to-index map and a map from each parameter to itself plus a
 * partner parameter. AllocateTemplate looks up the pairs, and when both functions are readable it
 * yields one combined function per address.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using PRIRORA.AssignerLib;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    internal sealed class DiskStreamBuilderType
    {
        public DiskStreamBuilderType()
        {
        }

        static DiskStreamBuilderType()
        {
            familyIndices = new Dictionary<Families, int>
            {
                { Families.Nio, 0 },
                { Families.NioChr, 1 }
            };

            // Element 0 of each array is the key parameter itself and element 1 is its partner,
            // and AllocateTemplate reads both positions.
            combinedParameters = new Dictionary<ConnectionProviderBuilderType, ConnectionProviderBuilderType[]>
            {
                { ConnectionProviderBuilderType.Gain, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.Gain, ConnectionProviderBuilderType.ActiveNetIoGain } },
                { ConnectionProviderBuilderType.Pad, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.Pad, ConnectionProviderBuilderType.NetIoPad } },
                { ConnectionProviderBuilderType.HighSensitivity, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.HighSensitivity, ConnectionProviderBuilderType.NetIoAnalogueMicInputMode } },
                { ConnectionProviderBuilderType.HpfIn, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.HpfIn, ConnectionProviderBuilderType.LimiterIn } }
            };
        }

        /// <summary>
        /// Nio maps to 0 and NioChr to 1; any other family falls back to the helper's default
        /// instead of throwing.
        /// </summary>
        private static int GetFamilyIndex(EnumValueEventArgs<Families> args)
        {
            return DiskStreamBuilderType.familyIndices.TryGetValueOrDefault<Families, int>(args.EnumValue);
        }

        /// <summary>
        /// This is an iterator, so getFunctionId runs only while the result is enumerated.
        /// </summary>
        public static IEnumerable<AssignerFunction> AllocateTemplate(System.Func<ConnectionProviderBuilderType, FunctionId> getFunctionId)
        {
            for (int i = 0; i < 2; i++)
            {
                // Gain + i is enum arithmetic. With i = 0 it selects Gain, and with i = 1 it
                // selects the next enum value, which must be a key in the table or the indexer
                // throws KeyNotFoundException.
                var parameters = DiskStreamBuilderType.combinedParameters[ConnectionProviderBuilderType.Gain + i];
                var firstFunction = getFunctionId(parameters[0]);
                var secondFunction = getFunctionId(parameters[1]);
                var minimum = firstFunction.Min() & secondFunction.Min();

                // The bitwise AND keeps only the access flags that both functions share, so the
                // Read test passes only when each function allows reading.
                var access = firstFunction.Access & secondFunction.Access;

                if ((int)(access & DisplayAs.Read) > 0)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        var indexFunction = new PRIRORA.AssignerLib.Adaptors.FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>.ValueEventArgsToIndex(firstFunction.DeviceUriFirst(), secondFunction.DeviceUriFirst(), GetFamilyIndex);
                        var addresses = new Addressing(i, j).Permutation<Families?>(EnumUtil.EnumBasedSort<Families>, (Families?)null);
                        foreach (var address in addresses)
                        {
                            // The same address indexes both functions, and the two results are
                            // merged with the assigner function's & operator.
                            yield return firstFunction[address] & secondFunction[address];
                        }
                    }
                }
            }
        }

        private static readonly Dictionary<Families, int> familyIndices;

        private static readonly Dictionary<ConnectionProviderBuilderType, ConnectionProviderBuilderType[]> combinedParameters;
    }
}
