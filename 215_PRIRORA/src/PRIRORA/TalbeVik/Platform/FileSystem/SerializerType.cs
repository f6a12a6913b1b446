namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	public enum SerializerType
	{
		Binary,
		Xml,
		DataContract,
	}
}
