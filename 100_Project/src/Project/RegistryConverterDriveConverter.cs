namespace PRIRORA.ProjectLib
{
	/// <summary>
	/// Empty is the first member, so it is the default value.
	/// </summary>
	internal enum RegistryConverterDriveConverter
	{
		Empty,
		Full,
	}
}
