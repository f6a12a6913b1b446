/*
 * Tags the assembly with the shared version string, passed to this marker attribute.
 */
[assembly: DanteBulkIO.AssemblyInfo(Shared.AssemblyInfo.AssemblyVersion)]

namespace DanteBulkIO
{
	internal class AssemblyInfoAttribute : System.Attribute
	{
		public AssemblyInfoAttribute(string str)
		{

		}
	}
}
