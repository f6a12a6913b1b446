/*
 * Extension methods that turn a recorder's indexed inputs and outputs into address pairs, either
 * for one index or for every position at once. LoadCondition registers each pair, together with
 * its physical child at index 1, with an affinity registry.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode {
    static class DomainConverterConditionInfo {
        /// <summary>
        /// Nested index used by LoadCondition to register each address's physical child beside the
        /// address itself.
        /// </summary>
        internal const int activeManager = 1;

        /// <summary>
        /// Returns the io pair for the given index, or null when its input or
        /// output is missing.
        /// </summary>
        public static AspectAttributeConditionInfo DisconnectNetwork(this IProvidesRecorderIO recorderIO, ushort index) {
            // The input is checked first, so a missing input returns null without the output being
            // looked up.
            Domain input = recorderIO.GetInput(index);

            if (input == null) {
                return null;
            }

            Domain output = recorderIO.GetOutput(index);

            if (output == null) {
                return null;
            }

            return new AspectAttributeConditionInfo {
                Input = input.Address,
                Output = output.Address,
            };
        }

        /// <summary>
        /// Pairs inputs with outputs by position. Zip is lazy and stops at the shorter sequence, so
        /// with 4 inputs and 3 outputs the fourth input gets no pair.
        /// </summary>
        public static IEnumerable<AspectAttributeConditionInfo> ReplaceControl(this IProvidesRecorderIO recorderIO) {
            return
                recorderIO.Inputs.
                Zip
                (
                    recorderIO.Outputs,
                    (input, output) => new AspectAttributeConditionInfo {
                        Input = input.Address,
                        Output = output.Address,
                    }
                );
        }

        public static void LoadCondition(this IProvidesRecorderIO recorderIO, IRegistersAffinities affinities) {
            foreach (AspectAttributeConditionInfo pathIO in
                recorderIO.
                ReplaceControl()) {
                affinities.Register(pathIO.Input,pathIO.Output);

                affinities.Register
                (
                    pathIO.Input.CreateNested((ushort)activeManager, RoutingAssignerArgs.IoStyle.Physical),
                    pathIO.Output.CreateNested((ushort)activeManager, RoutingAssignerArgs.IoStyle.Physical)
                );
            }
        }
    }
}
