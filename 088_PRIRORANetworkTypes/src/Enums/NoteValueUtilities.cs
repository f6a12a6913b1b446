/*
 * Maps each NoteValue to its length as a fraction of a whole note, and exposes a default
 * quarter-note value together with its prebuilt enum event args. A dotted value adds half of its
 * base length, and a triplet is two thirds of its base length. For example, HalfTriplet is 2/3 of
 * 0.5, which is 1/3.
 */
using System;

namespace PRIRORA.NetworkTypes.Enums
{


    public static class NoteValueUtilities
    {
        public static readonly NoteValue           DefaultNoteValue     = NoteValue.Quarter;
        /// <summary>
        /// Built once during type initialization from DefaultNoteValue. Static fields initialize in
        /// textual order, so this line must stay below that field; placed above it, it would read
        /// the enum's default value instead of Quarter.
        /// </summary>
        public static readonly EnumValueEventArgs<NoteValue> DefaultNoteValueArgs = EnumValueEventArgs<NoteValue>.GetEnumValueEventArgs( DefaultNoteValue );

        /// <summary>
        /// QuarterDotted gives 0.25 + 0.125 = 0.375, and EighthTriplet gives 1/12, about 0.0833.
        /// </summary>
        public static double GetNoteValueAsFraction(NoteValue noteValue)
        {

            switch( noteValue )
            {
                case NoteValue.Whole:
                {
                    return 1.0;
                }
                case NoteValue.HalfDotted:
                {
                    return 0.5 + 0.25;
                }
                case NoteValue.Half:
                {
                    return 0.50;
                }
                case NoteValue.HalfTriplet:
                {
                    return 1.0 / 3.0;
                }
                case NoteValue.QuarterDotted:
                {
                    return 0.25 + 0.125;
                }
                case NoteValue.Quarter:
                {
                    return 0.25;
                }
                case NoteValue.QuarterTriplet:
                {
                    return 1.0 / 6.0;
                }
                case NoteValue.EighthDotted :
                {
                    return 0.125 + 0.0625;
                }
                case NoteValue.Eighth:
                {
                    return 0.125;
                }
                case NoteValue.EighthTriplet:
                {
                    return 1.0 / 12.0;
                }
                case NoteValue.SixteenthDotted:
                {
                    return 0.0625 + 0.03125;
                }
                case NoteValue.Sixteenth:
                {
                    return 0.0625;
                }
                case NoteValue.SixteenthTriplet:
                {
                    return 1.0 / 24.0;
                }
                default:
                    // Any NoteValue without a case here, such as an integer cast to the enum
                    // outside its defined members, throws instead of returning a length.
                    throw new ArgumentException( "NoteValueUtilities - Fraction cannot be returned due to unknown NoteValue" );
            }
        }
    }
}
