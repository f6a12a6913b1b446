/*
 * Serializable work element that wraps one string, used to pass an item name. ToString returns
 * that string.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
	[DataContract]
	public class WorkElementStringData: WorkElementData
	{
		public WorkElementStringData()
		{
		}

		[DataMember]
		public string StringData{ get; set; }

		public override string ToString ()
		{
			return StringData;
		}

	}
}
