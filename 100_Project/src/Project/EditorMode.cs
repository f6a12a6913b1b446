/*
 * Declares a two-value editor mode enumeration, Default and Alternate, in the project library
 * namespace.
 */
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.ProjectLib
{
    enum EditorMode
    {
        Default,
        Alternate
    }
   
}
