/*
 * Units for displaying values, stored in a byte, so values must stay within 0 to 255. The sixteen
 * members use 0 to 15, and a zero default reads as DisplayUnitsUnknown rather than
 * DisplayUnitsAuto.
 */
namespace PRIRORA.NetworkTypes {
    using ProtoBuf;

    public enum DisplayUnits : byte {
        DisplayUnitsUnknown = 0,
        DisplayUnitsAuto = 1,
        DisplayUnitsSeconds = 2,
        DisplayUnitsMinutes = 3,
        DisplayUnitsMilliseconds = 4,
        DisplayUnitsBpm = 5,
        DisplayUnitsHz = 6,
        DisplayUnitsMeters = 7,
        DisplayUnitsCentimeters = 8,
        DisplayUnitsFeet = 9,
        DisplayUnitsInches = 10,
        DisplayUnitsFrames = 11,
        DisplayUnitsRelativeLoudnessK = 12,
        DisplayUnitsAbsoluteLoudnessK = 13,
        DisplayUnitsRelativeLoudnessU = 14,
        DisplayUnitsAbsoluteLoudnessU = 15,
    }
}
