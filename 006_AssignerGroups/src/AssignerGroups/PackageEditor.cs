namespace AssignerGroups
{
    interface PackageEditor
	{
		int GeneratePage { get; }
		
		int ExitProcess { get; }
		
		
	}
}
