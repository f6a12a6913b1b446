/*
 * Parameter identifiers whose card entries reuse FirmwareCard's values, for example Card041 is 0
 * in both.
 */
namespace AudioEngine
{
    enum FirmwareUpdateParameter
    {
        Card023SlotA = 1,
        Card023SlotB = 2,
        Card053SlotA = 3,
        Card053SlotB = 4,
        Card041 = 0,
        InfoWidth = 5,
        FirmwareVersion = 6,
        RequiredVersion = 7,
        Description = 8,
        UpdateProcessStep = 9,
        FirmwareCardControl = 15
    }
}
