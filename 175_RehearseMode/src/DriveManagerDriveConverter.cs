using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RehearseMode
{
    /// <summary>
    /// Extension methods for <see cref="IProvidesRecorderIO"/>.
    /// </summary>
    internal static class DriveManagerDriveConverter
    {
        /// <summary>
        /// Nesting index used to derive the nested input/output addresses that are registered
        /// alongside each pair.
        /// </summary>
        internal const int nameToken = 1;

        /// <summary>
        /// Returns a <see cref="PairedIO"/> which <see cref="PairedIO.Input"/>
        /// is count-nest <see cref="IProvidesRecorderIO.GetInput(ushort)"/>
        /// and <see cref="PairedIO.Output"/> is count-nest <see cref="IProvidesRecorderIO.GetOutput(ushort)"/>.
        /// Returns null if either input or output does not exist at 'count'.
        /// </summary>
        public static PairedIO AddCommand(this IProvidesRecorderIO ioProvider, ushort reasonCount)
        {
            PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");

            // The input is checked first; the output is not queried when the input is missing.
            var inputDomain = ioProvider.GetInput(reasonCount);
            if (inputDomain == null)
                return null;

            var outputDomain = ioProvider.GetOutput(reasonCount);
            if (outputDomain == null)
                return null;

            return new PairedIO
                   {
                       Input = inputDomain.Address,
                       Output = outputDomain.Address
                   };
        }

        /// <summary>
        /// Returns a sequence of <see cref="PairedIO"/> pairing <see cref="IProvidesRecorderIO.Inputs"/>
        /// and <see cref="IProvidesRecorderIO.Outputs"/> by index.
        /// </summary>
        public static IEnumerable<PairedIO> CheckComponent(this IProvidesRecorderIO ioProvider)
        {
            PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");

            // Zip stops at the shorter sequence, so surplus inputs or outputs are left unpaired.
            // For example, 3 inputs and 2 outputs give 2 pairs.
            return ioProvider.Inputs.Zip(
                ioProvider.Outputs,
                (input, output) => new PairedIO
                                   { Input = input.Address, Output = output.Address });
        }

        /// <summary>
        /// Registers a pair of Input-Output (and nested-1 outputs) which are provided 
        /// by the given <see cref="IProvidesRecorderIO"/>.
        /// </summary>
        public static void CleanAspect(this IProvidesRecorderIO ioProvider, IRegistersAffinities affinitiesRegistry)
        {
            PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");
            PriroraAssert.Assert(affinitiesRegistry != null, "affinitiesRegistry is null.");

            // Each pair adds two registrations: the base addresses and the addresses nested at
            // nameToken. For example, 4 pairs give 8 Register calls.
            foreach (var io in ioProvider.CheckComponent())
            {
                affinitiesRegistry.Register(io.Input, io.Output);
                affinitiesRegistry.Register(
                    io.Input.CreateNested(nameToken, RoutingAssignerArgs.IoStyle.None),
                    io.Output.CreateNested(nameToken, RoutingAssignerArgs.IoStyle.None));
            }
        }
    }
}
