/*
 * Holds the display titles and default device names for the sixteen-input and eight in/out stage
 * boxes, each in plain and compensated form.
 */
namespace PRIRORA.DanteStageBox
{
    public static class Constants
    {
        /// <summary>
        /// SixteenInStageBoxTitle and UncompensatedSixteenInStageBoxTitle hold the same text, as do
        /// the two eight I/O titles below. Compensated titles differ only by the " (Compensated)"
        /// suffix, and compensated default names only by "-Comp".
        /// </summary>
        public const string SixteenInStageBoxTitle = "16 In Dante Stage Box";
        public const string UncompensatedSixteenInStageBoxTitle = "16 In Dante Stage Box";
        public const string CompensatedSixteenInStageBoxTitle = "16 In Dante Stage Box (Compensated)";
        public const string EightInOutStageBoxTitle = "8 I/O Dante Stage Box";
        public const string UncompensatedEightInOutStageBoxTitle = "8 I/O Dante Stage Box";
        public const string CompensatedEightInOutStageBoxTitle = "8 I/O Dante Stage Box (Compensated)";
        public const string UncompensatedEightInOutStageBoxDefaultName = "PRIRORA-NetIO-SBi8o8";
        public const string CompensatedEightInOutStageBoxDefaultName = "PRIRORA-NetIO-SBi8o8-Comp";
        public const string UncompensatedSixteenInStageBoxDefaultName = "PRIRORA-NetIO-SBi16";
        public const string CompensatedSixteenInStageBoxDefaultName = "PRIRORA-NetIO-SBi16-Comp";
    }
}
