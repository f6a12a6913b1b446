/*
 * Extension helpers that build input/output address pairs from an IProvidesRecorderIO, either for
 * one channel or for all positions, and register every pair with an affinity registrar.
 */
namespace RehearseMode
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RehearseMode;

    internal static class TemplateDesignerGroupAttribute
    {
        internal const int handlerCount = 1;

        /// <summary>
        /// Input is checked first, so the output is not requested when the channel has no input;
        /// either side missing gives null.
        /// </summary>
        public static ConditionTreeGroupAttribute ClearServer(this IProvidesRecorderIO recorderIO, ushort channel)
        {
            Domain input = recorderIO.GetInput(channel);
            if (input == null)
            {
                return null;
            }
            Domain output = recorderIO.GetOutput(channel);
            if (output == null)
            {
                return null;
            }
            return new ConditionTreeGroupAttribute {Input = input.Address, Output = output.Address};
        }

        public static IEnumerable< ConditionTreeGroupAttribute> AttachConnection(this IProvidesRecorderIO recorderIO)
        {
            // Inputs and Outputs are paired by position and Zip stops at the shorter sequence; the
            // result is lazy and is rebuilt on each enumeration.
            return recorderIO.Inputs.Zip(recorderIO.Outputs,
                                           (input, output) =>
                                           new ConditionTreeGroupAttribute {Input = input.Address, Output = output.Address});
        }

        public static void DeployControl(this IProvidesRecorderIO recorderIO, IRegistersAffinities registrar)
        {
            foreach (ConditionTreeGroupAttribute pathIO in recorderIO.AttachConnection())
            {
                registrar.Register(pathIO.Input, pathIO.Output);
                // Besides the pair itself, the addresses nested at index 1 under input and output
                // are registered too, so each pair adds two registrations.
                registrar.Register(pathIO.Input.CreateNested(1), pathIO.Output.CreateNested(1));
            }
        }
    }
}
