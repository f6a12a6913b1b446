/*
 * Note lengths from whole to sixteenth, with display labels where '.' marks dotted and 't' marks
 * triplet. From half down, each length comes as dotted, straight and then triplet. Counted in
 * quarter notes, 1/4. is 1.5, 1/4 is 1 and 1/4t is 2/3. Declaration order is therefore not
 * strictly by length: 1/2t, at 4/3, comes before 1/4., at 1.5.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum NoteValue
    {
        [System.ComponentModel.Description("1/1")]
        Whole,
        [System.ComponentModel.Description("1/2.")]
        HalfDotted,
        [System.ComponentModel.Description("1/2")]
        Half,
        [System.ComponentModel.Description("1/2t")]
        HalfTriplet,
        [System.ComponentModel.Description("1/4.")]
        QuarterDotted,
        [System.ComponentModel.Description("1/4")]
        Quarter,
        [System.ComponentModel.Description("1/4t")]
        QuarterTriplet,
        [System.ComponentModel.Description("1/8.")]
        EighthDotted,
        [System.ComponentModel.Description("1/8")]
        Eighth,
        [System.ComponentModel.Description("1/8t")]
        EighthTriplet,
        [System.ComponentModel.Description("1/16.")]
        SixteenthDotted,
        [System.ComponentModel.Description("1/16")]
        Sixteenth,
        [System.ComponentModel.Description("1/16t")]
        SixteenthTriplet
    }
}
