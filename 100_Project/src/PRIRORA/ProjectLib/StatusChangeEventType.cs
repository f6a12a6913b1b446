/*
 * Status event kinds; WorkElement.Run raises Started, Finished and Cancelled with these.
 */
namespace PRIRORA.ProjectLib
{
	public enum StatusChangeEventType
	{
		Started,
		Finished,
		Cancelled,
		Error
	}
}
