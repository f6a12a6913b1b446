/*
 * Base for the menu builders, supplying a shared "None" placeholder item and a factory that
 * creates empty captioned group nodes.
 */
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	internal abstract class FileAttributePartitionOptions
	{
		protected FileAttributePartitionOptions ()
		{
		}

		/// <summary>
		/// A single static instance, so every use refers to the same node object.
		/// </summary>
		public static readonly MenuListNode valuesID = new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", string.Empty, default(AssignerRegularity), 0, 0, AssignerFunctionLocation.Unknown, false));

		/// <summary>
		/// Despite its name, the parameter becomes the node's caption; the second value is always
		/// an empty string.
		/// </summary>
		public static MenuListNode DisposeAssembly (string activeSession)
		{
			return new MenuListNode(activeSession, string.Empty);
		}
	}
}
