/*
 * Four selection states; Unknown is first, so it is the default value.
 */
namespace PRIRORA.NetworkTypes
{
	public enum MessageSelectionStatus { Unknown, Off, On, Partial }
}
