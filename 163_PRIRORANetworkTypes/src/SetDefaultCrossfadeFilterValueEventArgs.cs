/*
 * A subclass that adds nothing to SetCrossfadeFilterValueEventArgs and is visible only inside this
 * assembly.
 */
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
	[DataContract]
	internal class SetDefaultCrossfadeFilterValueEventArgs : SetCrossfadeFilterValueEventArgs
	{

	}
}
