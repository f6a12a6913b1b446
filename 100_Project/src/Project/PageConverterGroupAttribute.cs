/*
 * Supplies the filter used by the base class's AttachConnection: an item matches only on an exact
 * name and a client tag equal to the proxy's tag name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
	class PageConverterGroupAttribute : IconFactoryGroupAttribute
	{
		internal PageConverterGroupAttribute(ProxyClientDetails details)
		{
			ProxyDetails = details;
		}

		protected override bool ClearServer(BinaryProjectItemData bitmapData, string itemName)
		{
			 // include all images for the named entity
			return bitmapData.ItemName == itemName && bitmapData.ClientTagName == ProxyDetails.TagName;
		}
	}
}
