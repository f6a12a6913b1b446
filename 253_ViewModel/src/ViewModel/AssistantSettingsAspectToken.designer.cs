using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;

namespace ViewModel
{
    /// <summary>
    /// Preset file extension functions
    /// </summary>
    internal static class AssistantSettingsAspectToken
    {
        #region Conversion Methods
        /// <summary>
        /// Get the file extension string from a PresetPathElem
        /// </summary>
        public static string DeployCommand(this PresetPathElem id)
        {
            switch (id)
            {
                case PresetPathElem.Fader:
                    return ".fader";
                case PresetPathElem.Eq:
                    return  ".eq";
                case PresetPathElem.EqBand:
                    return  ".eqband";
                case PresetPathElem.EqFilt:
                    return  ".eqfilt";
                case PresetPathElem.Dyn:
                    return  ".dyn";
                case PresetPathElem.Comp:
                    return  ".comp";
                case PresetPathElem.Gate:
                    return  ".gate";
                case PresetPathElem.DelTime:
                    return  ".deltime";
                case PresetPathElem.DelFilt:
                    return  ".delfilt";
                case PresetPathElem.Flow:
                    return  ".flow";
                case PresetPathElem.Pan:
                    return  ".pan";
                case PresetPathElem.Input:
                    return  ".input";
                case PresetPathElem.MuteGpVca: 
                    return ".mutegpvca";
                case PresetPathElem.Insert:
                    return  ".insert";
                case PresetPathElem.Path:
                    return  ".path";
                default:
                    return "";
            }
        }

        internal static string AttachFile(PresetTypeArg id)
        {
            switch (id.CurrentPresetDataType)
            {
                case PresetDataType.Path:
                    return PresetPathRegularityHelper.PresetFileSuffix(id.PresetRegularity) + GetPresetFileExt(id.PathElemType);

                case PresetDataType.SingleEffect:
                    return EffectsRackTypeHelper.GetFileExt(id.PresetFxType) + ".fxpre";

                case PresetDataType.EffectsRack:
                    return ".fxrackpre";

                default:
                    Console.WriteLine("GetFileExtFromPresetData: bad Preset data type!");
                    throw new ArgumentException("arg");
            }
        }

        public static List<string> ReduceSelection(PresetPathElem id, PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            switch (id)
            {
                case PresetPathElem.Path:
                    return GetPathFileExts(regularity);

                case PresetPathElem.Eq:
                    return GetEqFileExts(regularity);

                case PresetPathElem.EqFilt:
                    return GetEqFiltFileExts(regularity);

                case PresetPathElem.EqBand:
                    return GetEqBandFileExts(regularity);

                case PresetPathElem.Pan:
                    return GetPanFileExts(regularity);

                case PresetPathElem.Input:
                    return GetInputFileExts(regularity);

                case PresetPathElem.Fader:
                    return GetFaderFileExts(regularity);

                case PresetPathElem.Comp:
                    return GetCompFileExts(regularity);

                case PresetPathElem.Gate:
                    return GetGateFileExts(regularity);

                case PresetPathElem.DelFilt:
                    return GetDelFiltFileExts(regularity);

                case PresetPathElem.DelTime:
                    return GetDelTimeFileExts(regularity);
            }

            return new List<string> { GetPresetFileExt(id) };
        }

        #endregion   // Conversion Methods

        #region Extension Methods
        private static List<string> GetPathFileExts(this AssignerRegularity regularity)
        {
            return PresetPathRegularityHelper.PresetFileSuffix(regularity, GetPresetFileExt(PresetPathElem.Path));
        }

        private static List<string> GetEqFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.Eq) };
        }

        private static List<string> GetEqFiltFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.EqFilt) };
        }

        private static List<string> GetEqBandFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.EqBand) };
        }

        private static List<string> GetPanFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.Pan) };
        }

        private static List<string> GetInputFileExts(this AssignerRegularity regularity)
        {
            return PresetPathRegularityHelper.PresetFileSuffix(regularity, GetPresetFileExt(PresetPathElem.Input));
        }

        private static List<string> GetFaderFileExts(this AssignerRegularity regularity)
        {
            return PresetPathRegularityHelper.PresetFileSuffix(regularity, GetPresetFileExt(PresetPathElem.Fader));
        }

        private static List<string> GetCompFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.Comp) };
        }

        private static List<string> GetGateFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.Gate) };
        }

        private static List<string> GetDelFiltFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.DelFilt) };
        }

        private static List<string> GetDelTimeFileExts(this AssignerRegularity regularity)
        {
            return new List<string> { GetPresetFileExt(PresetPathElem.DelTime) };
        }

        private static string GetPresetFileExt(this PresetPathElem id)
        {
            return id.DeployCommand() + ".pre";
        }
        #endregion  // Extension Methods
    }
}
