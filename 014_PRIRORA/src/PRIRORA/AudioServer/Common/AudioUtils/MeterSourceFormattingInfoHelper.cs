/*
 * Converts a FormatComponent into MeterSourceFormattingInfo; the static builder only forwards to
 * the extension method, so both calls give the same result.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils {
    public static class MeterSourceFormattingInfoHelper {
        public static MeterSourceFormattingInfo BuildMeterSourceFormattingInfo(FormatComponent formatComponent) {
            return formatComponent.ToMeterSourceFormattingInfo();
        }

        public static MeterSourceFormattingInfo ToMeterSourceFormattingInfo(this FormatComponent formatComponent) {
            // Copies the short Label, not FullLabel or Name, together with the component type and
            // the X, Y and Z positions.
            return new MeterSourceFormattingInfo(formatComponent.Label, formatComponent.ComponentType, formatComponent.XPos, formatComponent.YPos, formatComponent.ZPos);
        }

    }
}
