using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Abstract <see cref="T:PRIRORA.TalbeVik.OutputActionLib.OutputAction" /> directory.
    /// </summary>
    internal abstract class ResourceScopeDirectoryManager<T0> : MenuSerializerDirectoryManager<T0> where T0 : OutputAction
	{
	}
}
