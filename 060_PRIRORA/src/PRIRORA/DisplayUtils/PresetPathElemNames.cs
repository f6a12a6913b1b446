/*
 * Maps each PresetPathElem value to the label shown for it, several of them renamed, such as Flow
 * as Proc Order and WholePath as All. A value without a case falls back to "Unknown:" followed by
 * the enum's text, so the method never returns null.
 */
namespace PRIRORA.DisplayUtils {
    using PRIRORA.NetworkTypes;

    public static class PresetPathElemNames {
        /// <summary>
        /// This is an extension method, so callers write pathElem.FullDisplayName().
        /// </summary>
        public static string FullDisplayName(this PresetPathElem pathElem) {
            switch (pathElem) {
            case PresetPathElem.Fader:
                return "Fader";
            case PresetPathElem.Equaliser:
                return "EQ+Filters";
            case PresetPathElem.EqualiserBands:
                return "EQ Bands";
            case PresetPathElem.EqualiserFilters:
                return "Filters";
            case PresetPathElem.Dynamics:
                return "Dynamics";
            case PresetPathElem.Compressor:
                return "Compressor";
            case PresetPathElem.Gate:
                return "Gate";
            case PresetPathElem.DelayTime:
                return "Delay Time";
            case PresetPathElem.DelayFilter:
                return "Delay AllPass";
            case PresetPathElem.Flow:
                return "Proc Order";
            case PresetPathElem.Panner:
                return "Pan";
            case PresetPathElem.Input:
                return "Input";
            case PresetPathElem.MuteGroupVca:
                return "Mute group VCA";
            case PresetPathElem.Inserts:
                return "Inserts";
            case PresetPathElem.WholePath:
                return "All";
            default:
                // For a numeric value that matches no named member, ToString gives the number
                // itself, so 99 becomes Unknown:99.
                return "Unknown:" + pathElem.ToString();
            }
        }
    }
}
