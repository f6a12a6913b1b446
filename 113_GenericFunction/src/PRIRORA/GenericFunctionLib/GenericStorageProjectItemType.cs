/*
 * Project item category for a generic storage; switches default to Misc and pass it on to
 * MakeGenericStorage.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum GenericStorageProjectItemType
    {
        Misc,
        MuteGroup,
        Fader,
        Meter,
        Solo,
        PathProcessing,
        LegacyBeforeLoad,
        LegacyLoadOnly,
        PanningSetup,
        Monitoring,
        ProductionAutomation,
        AfvControl,
        DawControl,
        DynamicAutomation
    }
}
