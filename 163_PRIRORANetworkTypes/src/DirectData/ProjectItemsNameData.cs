/*
 * Serializable work result listing project item names. ToString joins them with commas, so a list
 * of a and b gives a,b, and it prints null when the list is unset.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData
{
	[DataContract]
	public class ProjectItemsNameData : WorkElementData
	{
		public ProjectItemsNameData()
		{ }

		[DataMember]
		public List<string> ProjectItemNames{ get; set; }

		public override string ToString ()
		{
			if (ProjectItemNames == null) 
			{
				return "null";
			}

			return string.Join (",", ProjectItemNames);
		}
			

	}
}
