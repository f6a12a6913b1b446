/*
 * Turns phase-scope setting enum values into the short labels shown to users. Each overload maps
 * its known members to a fixed string and falls back to the enum's own name for any other value.
 */
namespace PRIRORA.NetworkTypes {
    public static class PhaseScopeParameterNameHelpers {
        public static string FullDisplayName(this PhaseScopeMeterType meterType) {
            switch (meterType) {
                case PhaseScopeMeterType.Peak: return "Peak";
                case PhaseScopeMeterType.RMS: return "RMS";
                // Values with no case here, including undefined numeric values, get the enum's
                // ToString() result and not an empty label.
                default: return meterType.ToString();
            }
        }

        public static string FullDisplayName(this PhaseScopePeakHoldTime peakHoldTime) {
            switch (peakHoldTime) {
                // Durations get compact labels with no space, such as "3sec".
                case PhaseScopePeakHoldTime.ThreeSec: return "3sec";
                case PhaseScopePeakHoldTime.TenSec: return "10sec";
                case PhaseScopePeakHoldTime.Infinite: return "Infinite";
                case PhaseScopePeakHoldTime.None: return "None";
                default: return peakHoldTime.ToString();
            }
        }

        public static string FullDisplayName(this PhaseScopeLeqIntegration leqIntegration) {
            switch (leqIntegration) {
                // Labels follow the compact form, switching to "min" for the minute settings.
                case PhaseScopeLeqIntegration.OneSec: return "1sec";
                case PhaseScopeLeqIntegration.TwoSec: return "2sec";
                case PhaseScopeLeqIntegration.TenSec: return "10sec";
                case PhaseScopeLeqIntegration.ThirtySec: return "30sec";
                case PhaseScopeLeqIntegration.OneMin: return "1min";
                case PhaseScopeLeqIntegration.TwoMin: return "2min";
                case PhaseScopeLeqIntegration.Infinite: return "Infinite";
                default: return leqIntegration.ToString();
            }
        }
    }
}
