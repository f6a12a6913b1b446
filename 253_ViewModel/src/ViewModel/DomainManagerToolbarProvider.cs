/*
 * Base for the toolbar providers: holds one shared "None" item and the helper they all use to make
 * labeled group nodes.
 */
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
	internal abstract class DomainManagerToolbarProvider
	{
		#region Construction

		protected DomainManagerToolbarProvider()
		{
		}

		#endregion Construction

		/// <summary>
		/// Being static readonly, every reference gets this one node, with Disabled regularity and
		/// an empty function name.
		/// </summary>
		public static readonly MenuListNode nextSyncObject = new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None",
					string.Empty, AssignerRegularity.Disabled, 0, 0, AssignerFunctionLocation.Unknown, false));

		#region Public static methods
		/// <summary>
		/// Group nodes carry only a label with an empty second argument; function items go below
		/// them as FunctionMenuListNode children.
		/// </summary>
		public static MenuListNode UpdateVector(string lockCache)
		{
			return new MenuListNode(lockCache, "");
		}

		#endregion Public static methods
	}
}
