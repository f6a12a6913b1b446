/*
 * Gets and sets a generator's function type, gain and variable tone frequency in Hz.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public interface IFunctionGeneratorProcess
    {
        GeneratorFunction FunctionType { get; set; }
        float Gain { get; set; }
        uint VariableToneFreqHz { get; set; }
    }
}
