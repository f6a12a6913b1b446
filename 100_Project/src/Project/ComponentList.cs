/*
 * Pairs a requested project item with a SolutionScope value; ToString joins the item's Name()
 * result and the scope with a colon.
 */
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
	// Hold Queue item
	internal class ComponentList
	{
		private IProjectItem requestedItem;

		private SolutionScope itemRequestType;

		#region Getters and Setters

		public IProjectItem RequestedItem
		{
			get { return requestedItem; }
			set { requestedItem = value; }
		}

		public SolutionScope ItemRequestType
		{
			get { return itemRequestType; }
			set { itemRequestType = value; }
		}

		#endregion

		public override string ToString()
		{
			// RequestedItem must be set before calling this, because Name() is called on it
			// directly.
			return RequestedItem.Name()
			       + ":" + ItemRequestType;
		}
	}
}
