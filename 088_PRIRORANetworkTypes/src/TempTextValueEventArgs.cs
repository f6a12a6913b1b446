/*
 * A text value that differs from TextValueEventArgs only in its runtime type, which the inherited
 * Equals compares.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
	[ProtoContract]
	[DataContract]
	public class TempTextValueEventArgs : TextValueEventArgs
	{
		public TempTextValueEventArgs(string txtValue)
			: base(txtValue)
		{
		}

		public TempTextValueEventArgs()
		{
		}
	}
}
