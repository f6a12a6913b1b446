namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	public enum WriteMode
	{
		NoOverWrite,
		ForceOverwrite
	}
}
