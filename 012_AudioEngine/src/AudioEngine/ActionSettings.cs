/*
 * Defines the numeric codes that the firmware update code sends to the audio engine and uses to
 * pick files: message numbers, card identifiers and plugin slot numbers. CardFirmwareUpdate sends
 * a FirmwareData message with the file bytes, then a FirmwareUpdateStart message. Before sending,
 * it masks the card value with 0xFF, so a Lattice card reaches the engine as its base card number.
 */
namespace AudioEngine
{
    /// <summary>
    /// Message numbers sent to the audio engine.
    /// </summary>
    internal enum AudioEngineTxMessage
    {
        Message0 = 0,
        Message1 = 1,
        Message2 = 2,
        Message3 = 3,
        Message4 = 4,
        Message5 = 5,
        Message6 = 6,
        Message7 = 7,
        Message8 = 8,
        Message9 = 9,
        Message10 = 10,
        Message11 = 11,
        Message12 = 12,
        Message13 = 13,
        Message14 = 14,
        Message15 = 15,
        Message16 = 16,
        Message17 = 17,
        Message18 = 18,
        Message19 = 19,
        Message20 = 20,
        Message21 = 21,
        Message22 = 22,
        Message23 = 23,
        Message24 = 24,
        Message25 = 25,
        Message26 = 26,
        Message27 = 27,
        Message28 = 28,
        Message29 = 29,
        Message30 = 30,
        Message31 = 31,
        Message32 = 32,
        Message33 = 33,
        Message34 = 34,
        Message35 = 35,
        Message36 = 36,
        Message37 = 37,
        Message38 = 38,
        Message39 = 39,
        Message40 = 40,
        Message41 = 41,
        Message42 = 42,
        Message43 = 43,
        Message44 = 44,
        Message45 = 45,
        Message46 = 46,
        Message47 = 47,
        Message48 = 48,
        Message49 = 49,
        Message50 = 50,
        Message51 = 51,
        Message52 = 52,
        Message53 = 53,
        Message54 = 54,
        Message55 = 55,
        Message56 = 56,
        Message57 = 57,
        Message58 = 58,
        Message59 = 59,
        Message60 = 60,
        Message61 = 61,
        Message62 = 62,
        Message63 = 63,
        Message64 = 64,
        Message65 = 65,
        Message66 = 66,
        Message67 = 67,
        Message68 = 68,
        Message69 = 69,
        Message70 = 70,
        Message71 = 71,
        Message72 = 72,
        /// <summary>
        /// Carries the firmware length as an int, then the file bytes; it is sent before
        /// FirmwareUpdateStart.
        /// </summary>
        FirmwareData = 73,
        Message74 = 74,
        Message75 = 75,
        Message76 = 76,
        Message77 = 77,
        /// <summary>
        /// Carries the pid, session, card and firmware length, in that order.
        /// </summary>
        FirmwareUpdateStart = 78,
        Message79 = 79,
        Message80 = 80,
        Message81 = 81,
        Message82 = 82,
        Message83 = 83,
        Message84 = 84,
        Message85 = 85,
        Message86 = 86,
        Message87 = 87,
        Message88 = 88,
        Message89 = 89,
        Message90 = 90,
        Message91 = 91,
        Message92 = 92,
        Message93 = 93,
        Message94 = 94,
        Message95 = 95,
        Message96 = 96
    }

    /// <summary>
    /// Base cards take values 0 to 4 and Lattice cards 256 to 260, in the same order, so the low
    /// byte of a Lattice value equals its base card. For example, Card053BLattice (260) &amp; 0xFF
    /// is 4, which is Card053B. The version builder adds a zero-based card index to each A member
    /// to reach the B member, so A and B must stay adjacent.
    /// </summary>
    internal enum FirmwareCard
    {
        Card041,
        Card023A,
        Card023B,
        Card053A,
        Card053B,
        /// <summary>
        /// The explicit 256 keeps the low byte of each Lattice member equal to the matching base
        /// member above.
        /// </summary>
        Card041Lattice = 256,
        Card023ALattice,
        Card023BLattice,
        Card053ALattice,
        Card053BLattice
    }

    enum PluginSlot
    {
        Slot0 = 0,
        Slot1,
        Slot2,
        Slot3,
        Slot4,
        Slot5,
        Slot6,
        Slot7,
        Slot8,
        Slot9,
        /// <summary>
        /// Values 10 to 14 have no names, so casting those ints gives unnamed PluginSlot values.
        /// </summary>
        Slot15 = 15
    }
}
