using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
	/// <summary>
	/// This class defines commonly used menu groups that are shared by several menus.
	/// </summary>
	internal abstract class PageInvokerGroupAttribute {
		/// <summary>
		/// Default constructor for subclasses
		/// </summary>
		protected PageInvokerGroupAttribute() { }

		/// <summary>
		/// Placeholder for a NoFunction
		/// </summary>
		public static readonly MenuListNode variableList = new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
					"None",
					string.Empty, // Undefined: used if no function assigned
					AssignerRegularity.SystemFunction,
					0,
					0,
					AssignerFunctionLocation.SoftKey,
					false,
					null, null, null)
					);

		/// <summary>
		/// Extract a submenu action
		/// </summary>
		/// <param name="handlerCount">Menu text</param>
		/// <returns>Submenu</returns>
		public static MenuListNode ExtractAction(string handlerCount) {
			// Returns a new empty node on every call, so two menus never share a submenu node.
			return new MenuListNode(handlerCount);
		}
	}
}
