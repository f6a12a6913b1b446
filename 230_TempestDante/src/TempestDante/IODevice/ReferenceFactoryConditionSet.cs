/*
 * Declares one operation, ClosePage, which takes a ConMon Client.
 */
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.IODevice
{
	internal interface ReferenceFactoryConditionSet
	{
		#region Public Methods

		void ClosePage(Client client);

		#endregion
	}
}
