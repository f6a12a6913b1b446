/*
 * Extension methods that pair a recorder's input and output domains into SymbolFactoryBuilderType
 * objects holding their addresses. SearchDevice builds one pair for a given number and returns
 * null if either side is missing. AllocateTemplate pairs Inputs with Outputs by position.
 * CheckAction registers each such pair as an affinity, and also the pair of their nested child
 * addresses at index parentName.
 */
namespace RehearseMode
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class GroupTokenBuilderType
    {
        /// <summary>
        /// Used as the nested index when CheckAction derives child addresses.
        /// </summary>
        internal const int parentName = 1;

        private static Func<Domain, Domain, SymbolFactoryBuilderType> pairSelector = null;

        public static SymbolFactoryBuilderType SearchDevice(this IProvidesRecorderIO recorderIo, ushort number)
        {
            var input = recorderIo.GetInput(number);
            if (input == null)
            {
                return null;
            }
            var output = recorderIo.GetOutput(number);
            if (output == null)
            {
                return null;
            }
            var pair = new SymbolFactoryBuilderType();
            pair.Input = input.Address;
            pair.Output = output.Address;
            return pair;
        }

        public static IEnumerable<SymbolFactoryBuilderType> AllocateTemplate(this IProvidesRecorderIO recorderIo)
        {
            var inputs = recorderIo.Inputs;
            var outputs = recorderIo.Outputs;
            if (GroupTokenBuilderType.pairSelector == null)
            {
                GroupTokenBuilderType.pairSelector = GroupTokenBuilderType.CreatePair;
            }
            // Zip stops at the shorter sequence, so unmatched inputs or outputs get no pair. The
            // result is lazy and evaluated only when enumerated.
            return inputs.Zip(outputs, GroupTokenBuilderType.pairSelector);
        }

        public static void CheckAction(this IProvidesRecorderIO recorderIo, IRegistersAffinities affinities)
        {
            foreach (var pair in recorderIo.AllocateTemplate())
            {
                affinities.Register(pair.Input, pair.Output);
                // Each pair therefore adds two registrations: the addresses themselves and their
                // nested children at index 1.
                affinities.Register(pair.Input.CreateNested(GroupTokenBuilderType.parentName, RoutingAssignerArgs.IoStyle.@in), pair.Output.CreateNested(GroupTokenBuilderType.parentName, RoutingAssignerArgs.IoStyle.@in));
            }
        }

        private static SymbolFactoryBuilderType CreatePair(Domain input, Domain output)
        {
            var pair = new SymbolFactoryBuilderType();
            pair.Input = input.Address;
            pair.Output = output.Address;
            return pair;
        }
    }
}
