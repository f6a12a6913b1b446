/*
 * Pairs a requested project item with a request type; ToString gives "name:type" and needs
 * RequestedItem set.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
	class ItemRequestedArgs
	{
		public IProjectItem RequestedItem { get; set; }

		public RequestType ItemRequestType { get; set; }

		public override string ToString()
		{
			return RequestedItem.Name() + ":" + ItemRequestType;
		}
	}
}
