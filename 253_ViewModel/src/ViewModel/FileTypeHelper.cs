/*
 * Maps preset kinds to file extensions. GetSuffix gives a short suffix for each preset path
 * element, and GetFileExt appends ".pre" to it. GetFileExtensions returns the list of extensions a
 * path element may use: for Path, Input and Fader this list comes from PresetPathRegularityHelper
 * and depends on the regularity, and for the others it is a single fixed extension.
 * GetFileExtFromPresetData picks the extension from the kind of preset data, and throws for any
 * kind it does not handle.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
    static class FileTypeHelper
    {

        /// <summary>
        /// Any member not listed, including values outside the enum, falls to the default and gets
        /// an empty suffix; GetFileExt then turns that into plain ".pre".
        /// </summary>
        public static string GetSuffix(this PresetPathElem self)
        {
            switch (self)
            {
                case PresetPathElem.Fader:
                    return ".fader";
                case PresetPathElem.Eq:
                    return ".eq";
                case PresetPathElem.EqBand:
                    return ".eqband";
                case PresetPathElem.EqFilt:
                    return ".eqfilt";
                case PresetPathElem.Dyn:
                    return ".dyn";
                case PresetPathElem.Comp:
                    return ".comp";
                case PresetPathElem.Gate:
                    return ".gate";
                case PresetPathElem.DelTime:
                    return ".deltime";
                case PresetPathElem.DelFilt:
                    return ".delfilt";
                case PresetPathElem.Flow:
                    return ".flow";
                case PresetPathElem.Pan:
                    return ".pan";
                case PresetPathElem.Input:
                    return ".input";
                case PresetPathElem.MuteGpVca:
                    return ".mutegpvca";
                case PresetPathElem.Insert:
                    return ".insert";
                case PresetPathElem.Path:
                    return ".path";
                default:
                    return "";
            }
        }

        internal static string GetFileExtFromPresetData(PresetTypeArg args)
        {
            switch (args.CurrentPresetDataType)
            {
                case PresetDataType.FaderParameter:
                    // For fader parameters, the regularity-specific suffix comes first and the
                    // path element's own extension follows it, so the element's ".pre" ending
                    // comes last.
                    return PresetPathRegularityHelper.PresetFileSuffix(args.PresetRegularity) + args.PathElemType.GetFileExt();
                case PresetDataType.Fx:
                    return EffectsRackTypeHelper.GetFileExt(args.PresetFxType) + ".fxpre";
                case PresetDataType.FxRack:
                    return ".fxrackpre";
                default:
                    // The message is written to the console first, and then the exception is
                    // thrown to the caller, so nothing is returned for unsupported data types.
                    Console.WriteLine("GetFileExtFromPresetData: bad Preset data type!");
                    throw new ArgumentException("arg");
            }
        }

        public static List<string> GetFileExtensions(PresetPathElem pathElem, AssignerRegularity regularity)
        {
            // Only Path, Input and Fader pass the regularity on to PresetPathRegularityHelper.
            // Every other case, including the default, ignores the regularity and returns a
            // one-item list. For example, Eq gives [".eq.pre"], and Dyn, which has no case here,
            // gives [".dyn.pre"] through the default branch.
            switch (pathElem)
            {
                case PresetPathElem.Path:
                    return GetPathFileExtensions(regularity);
                case PresetPathElem.Eq:
                    return GetEqFileExtensions(regularity);
                case PresetPathElem.EqFilt:
                    return GetEqFiltFileExtensions(regularity);
                case PresetPathElem.EqBand:
                    return GetEqBandFileExtensions(regularity);
                case PresetPathElem.Pan:
                    return GetPanFileExtensions(regularity);
                case PresetPathElem.Input:
                    return GetInputFileExtensions(regularity);
                case PresetPathElem.Fader:
                    return GetFaderFileExtensions(regularity);
                case PresetPathElem.Comp:
                    return GetCompFileExtensions(regularity);
                case PresetPathElem.Gate:
                    return GetGateFileExtensions(regularity);
                case PresetPathElem.DelFilt:
                    return GetDelFiltFileExtensions(regularity);
                case PresetPathElem.DelTime:
                    return GetDelTimeFileExtensions(regularity);
                default:
                    return new List<string> { GetFileExt(pathElem) };
            }
        }

        /// <summary>
        /// These helpers are declared as extension methods on AssignerRegularity, but
        /// GetFileExtensions calls them as plain static methods.
        /// </summary>
        private static List<string> GetPathFileExtensions(this AssignerRegularity regularity)
        {
            return PresetPathRegularityHelper.PresetFileSuffix(regularity, GetFileExt(PresetPathElem.Path));
        }

        private static List<string> GetEqFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.Eq) };
        }

        private static List<string> GetEqFiltFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.EqFilt) };
        }

        private static List<string> GetEqBandFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.EqBand) };
        }

        private static List<string> GetPanFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.Pan) };
        }

        private static List<string> GetInputFileExtensions(this AssignerRegularity regularity)
        {
            return PresetPathRegularityHelper.PresetFileSuffix(regularity, GetFileExt(PresetPathElem.Input));
        }

        private static List<string> GetFaderFileExtensions(this AssignerRegularity regularity)
        {
            return PresetPathRegularityHelper.PresetFileSuffix(regularity, GetFileExt(PresetPathElem.Fader));
        }

        private static List<string> GetCompFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.Comp) };
        }

        private static List<string> GetGateFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.Gate) };
        }

        private static List<string> GetDelFiltFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.DelFilt) };
        }

        private static List<string> GetDelTimeFileExtensions(this AssignerRegularity regularity)
        {
            return new List<string> { GetFileExt(PresetPathElem.DelTime) };
        }

        /// <summary>
        /// This appends ".pre" to the suffix, so Comp becomes ".comp.pre" and an unmapped element
        /// becomes ".pre".
        /// </summary>
        private static string GetFileExt(this PresetPathElem self)
        {
            return self.GetSuffix() + ".pre";
        }
    }
}
