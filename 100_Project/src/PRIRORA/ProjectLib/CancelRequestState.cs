/*
 * Cancellation states; WorkElement.RequestCancel returns Rejected or Pending, and Run turns
 * Pending into Finished.
 */
namespace PRIRORA.ProjectLib
{
	public enum CancelRequestState
	{
		NotRequested,
		Rejected,
		Pending,
		Finished,
	}
}
