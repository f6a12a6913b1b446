/*
 * Holds the factory and the remaining attribute objects of one enum field; Empty sets neither.
 */
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
	internal sealed class ParameterDescriptor
	{
		public static readonly ParameterDescriptor Empty = new ParameterDescriptor();

		public ParameterFactory Factory { get; set; }

		public object[] Behaviours { get; set; }
	}
}
