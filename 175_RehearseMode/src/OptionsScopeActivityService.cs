/*
 * Extension helpers that build connection entries from an IProvidesRecorderIO: one for a single
 * regular, one that pairs inputs with outputs, and one that registers each pair with an affinity
 * registry. IncreaseAction takes the pairs from LoadActivity and calls registry.Register twice for
 * each: once for the addresses themselves and once for their nested control addresses.
 */
namespace RehearseMode
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RehearseMode;

    /// <summary>
    /// Get paths with regulars.
    /// </summary>
    internal static class OptionsScopeActivityService
    {
        /// <summary>
        /// Nested index used to derive the control-domain address under each input and output
        /// address.
        /// </summary>
        internal const int RegularLocation = 1;

        public static ConnectionCollectionActivityService ClonePane(
            this IProvidesRecorderIO hostHolder,
            ushort regular)
        {
            // A missing input or output gives null rather than a half-filled entry; input is
            // checked first, so GetOutput is not called when input is absent.
            var input = hostHolder.GetInput(regular);

            if (input == null)
            {
                return null;
            }

            var output = hostHolder.GetOutput(regular);

            if (output == null)
            {
                return null;
            }

            return new ConnectionCollectionActivityService { Input = input.Address, Output = output.Address };
        }

        public static IEnumerable<ConnectionCollectionActivityService> LoadActivity(this IProvidesRecorderIO hostHolder)
        {
            // Pairs inputs and outputs by position; Zip stops at the shorter sequence, so extras
            // on either side are dropped without error, and the pairing is evaluated lazily on
            // each enumeration.
            return hostHolder.Inputs.Zip(hostHolder.Outputs, (i, o) => new ConnectionCollectionActivityService { Input = i.Address, Output = o.Address });
        }

        public static void IncreaseAction(this IProvidesRecorderIO hostHolder, IRegistersAffinities registry)
        {
            foreach (var io in hostHolder.LoadActivity())
            {
                // Register IO for same sub-host
                registry.Register(io.Input, io.Output);

                // Register control domains for same sub-host
                registry.Register(
                    io.Input.CreateNested(OptionsScopeActivityService.RegularLocation, 0),
                    io.Output.CreateNested(OptionsScopeActivityService.RegularLocation, 0));
            }
        }
    }
}
