using System.Collections.Generic;

using PRIRORA.DspIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Parameters;

namespace AudioServer
{
    /// <summary>
    /// Set of utility methods for enumerable collections..
    /// </summary>
    static class PartitionList
    {
        /// <summary>
        /// Makes the parameter control for the given dest(s) available to the rest of the system via a suitable
        /// ParameterControlRegistry.
        /// </summary>
        /// <param name="dests">Dests to publish</param>
        public static void PublishDeployment(this IEnumerable<IconContext> dests)
        {
            PriroraAssert.Assert(dests != null, "dests != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(dests, dest => dest != null), "PriroraAssert.ForAll(dests, dest => dest != null)");
            
            var parameterControlRegistry = DspAudioParameterControllersLookup.DspDestParameterControlRegistry;

            foreach (var dest in dests)
            {
                var parameterControl = dest.DeleteVector();
                if (parameterControl != null)
                {
                    parameterControlRegistry.Register(dest, parameterControl);
                }
            }
        }
    }
}
