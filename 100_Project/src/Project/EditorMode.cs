using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.Collections;
using PRIRORA.NetworkTypes;


namespace Project
{
    /// <summary>
    /// Editor modes; Default is the zero value of the enum.
    /// </summary>
    enum EditorMode
    {
        Default,
        Alternate
    }
   
}
