/*
 * Base for the menu-building contexts: a shared placeholder node and a helper that makes empty
 * captioned menu nodes.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace ViewModel
{
	internal abstract class ConditionServiceLineContext
	{
		protected ConditionServiceLineContext()
		{
		}

		/// <summary>
		/// One static "None" item with no assigner or location, shared by every caller.
		/// </summary>
		public static readonly MenuListNode idLength = new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None",
			string.Empty,
			AssignerRegularity.NoOp,
			0,
			0,
			AssignerFunctionLocation.NoOp,
			false, null, null, null));

		public static MenuListNode RegisterTextFile(string captionID)
		{
			return new MenuListNode(captionID, "");
		}
	}
}
