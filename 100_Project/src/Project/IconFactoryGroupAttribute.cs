using System;
using PRIRORA.ProjectLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace Project
{
	abstract class IconFactoryGroupAttribute
	{
		PRIRORA.ProjectLib.ProxyClientDetails clientDetails;

		// derived classes can see this, but should not write to it
		protected PRIRORA.ProjectLib.ProxyClientDetails ProxyDetails {
			get {
				return clientDetails;	
			}
			set {
				clientDetails = value;
			} 
		}


		/// <summary>
		/// The exact-name matches come first, followed by any child entries in natural order.
		/// </summary>
		public IEnumerable<BinaryProjectItemData> AttachConnection(IEnumerable<BinaryProjectItemData> RequestedItem, ProjectItemStatusData ItemRequestData)
		{
            // get bitmaps starting with the requested name - any
            // suffix from XXXX_0 to XXXX_nn inclusive are included
            // in this list...
            var bitmapsList = RequestedItem.Where(item => ClearServer(item, ItemRequestData.ItemName)).ToList();

			// but if this is a folder, then we may also have child directories, and we
			// must include the items in these directories too.
			if(
				ItemRequestData.ItemType == ProjectItemType.ProjectItemIndexContainer
			  )
			{
				// find child directories
				var folderChildren = RequestedItem.Where(item => item.ItemName.StartsWith(ItemRequestData.ItemName) && item.ItemName != ItemRequestData.ItemName).ToList();
				// to enforce folder ordering, order the list using a proper natural compare function 
				// Need to us naturalsort for the folders, so the databaselooks 
				// "Folder_9" < "FOlder_10" and "Folder_9_..." < "Folder_10_..."
				folderChildren = folderChildren.OrderBy(i => i.ItemName, NaturalSortComparer.Ascending).ToList();
				// Child entries are not checked by ClearServer, so they are added no matter which
				// client they are tagged for.
				bitmapsList.AddRange(folderChildren);
				// Child images and folder item names and/or suffixes will now be 
				// correctly ordered in the list..
			}

			return bitmapsList;
		}

		/// <summary>
		/// Decides which entries with the requested name are kept.
		/// </summary>
		protected abstract bool ClearServer(BinaryProjectItemData bitmapData, string itemName);
	}
}
