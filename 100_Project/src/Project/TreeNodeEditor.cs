/*
 * Declares a two-value enumeration, childHandler and sessionPosition, with the underlying values 0
 * and 1.
 */
using PRIRORA.UtilsLib;
using ProjectLib = PRIRORA.ProjectLib;
using TalbeVik = PRIRORA.TalbeVik;
using NetworkTypes = PRIRORA.NetworkTypes;
using DirectData = PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    public enum TreeNodeEditor
    {
        childHandler,
        sessionPosition
    }
}
