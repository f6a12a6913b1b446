/*
 * Chooses the shared translator for a parameter type, one lookup for float OSC data and one for
 * integer OSC data, each returning a Singleton instance or null when the type has none.
 */
using System;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Interfaces;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    internal static class ValueTranslation
    {
        public static ITranslatesOscValues<double, float> GetFloatTranslator(ParameterType type)
        {
            switch (type)
            {
                // Real, toggle and integer parameters share the percentage translator, the bounded
                // straight-through type gets the direct one, and string parameters return null.
                case ParameterType.Real:
                case ParameterType.ToggleSwitch:
                case ParameterType.IntegerParameter:
                    return Singleton<FloatPercentageTranslator>.Instance;
                case ParameterType.BoundedRealStraightThroughParameter:
                    return Singleton<FloatDoubleStraightThroughTranslator>.Instance;
                default:
                    return null;
            }
        }

        public static ITranslatesOscValues<double, int> GetIntegerTranslator(ParameterType type)
        {
            switch (type)
            {
                // Real values have no integer translator and return null.
                case ParameterType.ToggleSwitch:
                case ParameterType.IntegerParameter:
                    return Singleton<IntPercentageTranslator>.Instance;
                default:
                    return null;
            }
        }
    }
}
