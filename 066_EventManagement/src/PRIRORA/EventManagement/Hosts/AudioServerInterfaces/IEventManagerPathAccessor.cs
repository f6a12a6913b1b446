/*
 * Looks up an IEventManagerAccessiblePath from an AssignerRegularity and an integer regular.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement.Hosts.AudioServerInterfaces
{
	public interface IEventManagerPathAccessor
	{
		#region Methods

		IEventManagerAccessiblePath GetPath(AssignerRegularity regularity, int regular);

		#endregion Methods
	}
}
