using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
	internal abstract class BitmapTreeSymbolSite
	{
		private ProxyClientDetails proxyDetails;
		protected abstract bool SaveStream(BinaryProjectItemData data, string itemName);

		protected BitmapTreeSymbolSite()
		{
		}

		protected ProxyClientDetails ProxyDetails
		{
			get { return proxyDetails;}
			set { proxyDetails = value;}
		}

		/// <summary>
		/// On project load, we break down user data by the below classes.
		/// </summary>
		/// <param name="projectData"></param>
		/// <param name="statusData"></param>
		/// <returns></returns>
		public IEnumerable<BinaryProjectItemData> ChangeMemory(IEnumerable<BinaryProjectItemData> projectData, ProjectItemStatusData statusData)
		{
			// The subclass filter decides which records belong to this client's own item.
			var result = projectData.Where(data => SaveStream(data, statusData.ItemName)).ToList();

			if (statusData.ItemType == ProjectItemType.Collection)
			{
				// A prefix match alone picks children, so any record whose name starts with the
				// collection name, such as "Test#12" under "Test#1", counts as a child.
				var childData = projectData.Where(data => data.ItemName.StartsWith(statusData.ItemName) && data.ItemName != statusData.ItemName)
					.ToList();

				// Natural ordering keeps numeric suffixes in numeric order, e.g. "Test#2" before
				// "Test#10".
				childData = childData.OrderBy(item => item.ItemName, NaturalSortComparer.AscendingCaseSensitive).ToList();
				// add sorted child project data to the active parent list
				result.AddRange(childData);
			}

			return result;
		}
	}

	/// <summary>
	/// Specialized class for device tables.
	/// </summary>
	internal class DeviceTableSymbolSite : BitmapTreeSymbolSite
	{
		internal DeviceTableSymbolSite(ProxyClientDetails details)
		{
			ProxyDetails = details;
		}

		protected override bool SaveStream(BinaryProjectItemData data, string itemName)
		{
			return data.ItemName == itemName && data.ClientTagName == ProxyDetails.TagName;
		}
	}

	/// <summary>
	/// Specialized class for types Methods and Views.
	/// </summary>
	internal class ToolboxTypeSymbolSite : BitmapTreeSymbolSite
	{
		internal ToolboxTypeSymbolSite(ProxyClientDetails details)
		{
			ProxyDetails = details;
		}

		protected override bool SaveStream(BinaryProjectItemData data, string itemName)
		{
			// Records without a client tag never match this client.
			if (data.ClientTagName != null)
			{
				// The client type only needs to appear somewhere inside the record's tag, not
				// match it exactly.
				return  string.Equals(data.ItemName, itemName)
				        && data.ClientTagName.Contains(ProxyDetails.Type.ToString());
			}

			return false;
		}
	}
}
