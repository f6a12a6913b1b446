/*
 * Grouping kinds handed to MakeGenericGrouping; read-only switches pick NoGroupingMasterSlave when
 * master-slave support is requested.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum GenericFunctionGroupingClass
    {
        BoolRelativeGrouping,
        OffsetRelativeGrouping,
        FactorRelativeGrouping,
        LinkToGrouping,
        NoGrouping,
        NoGroupingMasterSlave
    }
}
