/*
 * Monitor source for a studio monitor: None or one of 24 numbered sources. Each value equals the
 * number in its Description, so Src7 is 7 and displays as 7. A source number n from 1 to 24
 * therefore converts with a plain cast.
 */
namespace PRIRORA.NetworkTypes.AudioProcessingAssignerArgs
{
    public enum StudioMonitorMonitorSource
    {
        /// <summary>
        /// None is 0, so a field that is left at its default reads as no source.
        /// </summary>
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("1")]
        Src1 = 1,
        [System.ComponentModel.Description("2")]
        Src2 = 2,
        [System.ComponentModel.Description("3")]
        Src3 = 3,
        [System.ComponentModel.Description("4")]
        Src4 = 4,
        [System.ComponentModel.Description("5")]
        Src5 = 5,
        [System.ComponentModel.Description("6")]
        Src6 = 6,
        [System.ComponentModel.Description("7")]
        Src7 = 7,
        [System.ComponentModel.Description("8")]
        Src8 = 8,
        [System.ComponentModel.Description("9")]
        Src9 = 9,
        [System.ComponentModel.Description("10")]
        Src10 = 10,
        [System.ComponentModel.Description("11")]
        Src11 = 11,
        [System.ComponentModel.Description("12")]
        Src12 = 12,
        [System.ComponentModel.Description("13")]
        Src13 = 13,
        [System.ComponentModel.Description("14")]
        Src14 = 14,
        [System.ComponentModel.Description("15")]
        Src15 = 15,
        [System.ComponentModel.Description("16")]
        Src16 = 16,
        [System.ComponentModel.Description("17")]
        Src17 = 17,
        [System.ComponentModel.Description("18")]
        Src18 = 18,
        [System.ComponentModel.Description("19")]
        Src19 = 19,
        [System.ComponentModel.Description("20")]
        Src20 = 20,
        [System.ComponentModel.Description("21")]
        Src21 = 21,
        [System.ComponentModel.Description("22")]
        Src22 = 22,
        [System.ComponentModel.Description("23")]
        Src23 = 23,
        /// <summary>
        /// A cast from an int outside 0 to 24, such as 25, still succeeds in C#, but the result has
        /// no member name and no Description.
        /// </summary>
        [System.ComponentModel.Description("24")]
        Src24 = 24,
    }
}
