using PRIRORA.NetworkTypes;
using System;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Provide methods for helping to write preset files, etc.
    /// </summary>
    public static class PresetExtensionHelper
    {
        /// <summary>
        /// Get a preset data's file name extension based on what it is.
        /// NEVER use this to set a KNOWN TYPE preset data arg's file name extension, since this will erroneously include the hardware type implicit in the regularity of preset and rack preset objects.
        /// </summary>
        /// <param name="arg">The preset data arg.</param>
        /// <returns>Preset data type file name extension suffix which DOES NOT include the file extension. Throws ArgumentException if the arg's data type is unknown.</returns>
        public static string GetFileExtFromPresetData(PresetCommandArg arg)
        {
            // A PRESET suffix depends on its regularity and an EFFECT_RACK suffix on its rack
            // effect type, while RACK_PRESET always gets one fixed suffix.
            switch (arg.DataType)
            {
                case PresetDataType.PRESET:
                    return PresetPathRegularityHelper.PresetFileSuffix(arg.PresetRegularity) + ".preset";
                case PresetDataType.EFFECT_RACK:
                    return EffectsRackTypeEx.GetFileExt(arg.FxRackEffectType) + ".fxpre";
                case PresetDataType.RACK_PRESET:
                    return ".fxrackpre";
                case PresetDataType.UNKNOWN:
                // UNKNOWN and any unlisted enum value share this path. The message is written to
                // the console before the throw, so callers that catch the exception still leave a
                // trace.
                default:
                    Console.WriteLine("GetFileExtFromPresetData: bad Preset data type!");
                    throw new ArgumentException("arg");
            }
        }
    }
}
