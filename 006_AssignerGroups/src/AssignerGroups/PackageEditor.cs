/*
 * Interface exposing two read-only integer properties.
 */
namespace PRIRORA.AssignerGroups
{
    interface PackageEditor
	{
		int GeneratePage { get; }
		
		int ExitProcess { get; }
		
		
	}
}
