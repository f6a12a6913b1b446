/*
 * Builds assigner functions for LED state. SearchDevice wraps the blue and red LED functions in
 * one index-forwarding function whose index comes from GetLedIndex. It then yields that function
 * for every page address of rows 0 to 3. The static constructor fills a table that pairs line-gain
 * parameters with their mic-gain counterparts.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Parameters;
    using PRIRORA.UtilsLib;

    internal sealed class RegistryFactoryBuilderType
    {
        public RegistryFactoryBuilderType()
        {
        }

        static RegistryFactoryBuilderType()
        {
            // Each key maps to itself followed by its mic counterpart, for example NetIoLineGain
            // to NetIoLineGain and NetIoMicGain.
            gainCompensationParameters = new Dictionary<ConnectionProviderBuilderType, ConnectionProviderBuilderType[]>
            {
                { ConnectionProviderBuilderType.NetIoLineGain, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.NetIoLineGain, ConnectionProviderBuilderType.NetIoMicGain } },
                { ConnectionProviderBuilderType.NetIoLineGainCompensationPoint, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.NetIoLineGainCompensationPoint, ConnectionProviderBuilderType.NetIoMicGainCompensationPoint } },
                { ConnectionProviderBuilderType.NetIoLineGainCompensatingTrim, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.NetIoLineGainCompensatingTrim, ConnectionProviderBuilderType.NetIoMicGainCompensatingTrim } },
                { ConnectionProviderBuilderType.ResetNetIoLineGainCompensation, new ConnectionProviderBuilderType[] { ConnectionProviderBuilderType.ResetNetIoLineGainCompensation, ConnectionProviderBuilderType.ResetNetIoMicGainCompensation } }
            };
        }

        public static System.Collections.Generic.IEnumerable<AssignerFunction> SearchDevice(System.Func<ConnectionProviderBuilderType, FunctionId> getFunctionId)
        {
            // Because the method is an iterator, both getFunctionId calls happen on the first
            // MoveNext, not when SearchDevice is called. The one forwarding function then serves
            // every address.
            var ledFunction = new PRIRORA.AssignerLib.Adaptors.FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex(getFunctionId(ConnectionProviderBuilderType.NetIoLedsBlue), getFunctionId(ConnectionProviderBuilderType.NetIoLedsRed), GetLedIndex);
            for (int i = 0; i < 4; i++)
            {
                var addressing = new Addressing(i, 0);
                // Each page address produced for the pair (i, 0) indexes the same forwarding
                // function.
                foreach (var page in addressing.Permutation<IoPage?>(EnumUtil.EnumBasedSort<IoPage>, (IoPage?)null))
                {
                    yield return ledFunction[page];
                }
            }
        }

        private static int GetLedIndex(LedValueEventArgs args)
        {
            // Only LedStatus.On gives index 1; every other status gives 0.
            return args.LedStatus == LedStatus.On ? 1 : 0;
        }

        private static readonly Dictionary<ConnectionProviderBuilderType, ConnectionProviderBuilderType[]> gainCompensationParameters;

        private static PRIRORA.AssignerLib.Adaptors.FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex ledIndex;
    }
}
