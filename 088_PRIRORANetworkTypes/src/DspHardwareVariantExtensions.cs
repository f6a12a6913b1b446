/*
 * Classifies DspHardwareVariant values by plain equality tests, each predicate matching one or two
 * variants. The virtualised test combines the VTE1 and VTE2 checks with the Qemu variant, and code
 * download support is simply its negation.
 */
namespace PRIRORA.NetworkTypes
{
    public static class DspHardwareVariantExtensions
    {
        public static bool IsT80(this DspHardwareVariant hv) => hv == DspHardwareVariant.DualIntelXeonE52680V2;

        public static bool IsTE2(this DspHardwareVariant hv) => hv == DspHardwareVariant.SingleIntelXeonGold6230R;

        /// <summary>
        /// Two variants count as T25; they differ only by the board suffix on the second.
        /// </summary>
        public static bool IsT25(this DspHardwareVariant hv) => hv == DspHardwareVariant.SingleIntelXeonE52618LV4 || hv == DspHardwareVariant.SingleIntelXeonE52618LV4_MoboX10SRWF;

        public static bool IsTE1(this DspHardwareVariant hv) => hv == DspHardwareVariant.SingleIntelXeonSilver4210R;

        public static bool IsVTE1(this DspHardwareVariant hv) => hv == DspHardwareVariant.LinuxAwsEc2C5_4xlarge;

        public static bool IsVTE2(this DspHardwareVariant hv) => hv == DspHardwareVariant.LinuxAwsEc2C7i_16xlarge;

        public static bool IsVirtualisedTEngine(this DspHardwareVariant hv) => hv.IsVTE1() || hv.IsVTE2() || hv == DspHardwareVariant.VirtualisedQemu;
        public static bool SupportsDspCodeDownload(this DspHardwareVariant hv) => hv.IsVirtualisedTEngine() == false;
    }
}
