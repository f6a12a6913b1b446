/*
 * Abstract InsertGroupSelector subclass that stubs out both overrides: the group name is always
 * empty and slot changes are ignored.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	abstract class BookmarkHelperOutlineAttribute: InsertGroupSelector
    {
		#region Protected Methods

		/// <summary>
		/// Private, so only nested types can derive; every base argument is null.
		/// </summary>
		private BookmarkHelperOutlineAttribute() : base(null, null, null, null, null, null)
		{
		}

		protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
		{
			return string.Empty;
		}

		protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
		{
		}

		#endregion
	}
}
