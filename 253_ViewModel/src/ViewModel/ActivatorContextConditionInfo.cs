/*
 * Builds a "KVM Functions" menu tree the first time KvmFunctionsBranch is read, and keeps it. The
 * tree has one submenu for each of users 1 to 3. Each submenu holds seven toolbar function items:
 * PC1, PC2 and Aux each sent to left and to right, plus external keyboard and mouse sent to PC1.
 * The inherited UnregisterRegistry creates the named branch nodes. ToggleNode builds each item's
 * function name from a source and a destination.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal sealed class ActivatorContextConditionInfo : SelectionEventArgsConditionInfo
	{
		private MenuListNode currentWindow = null;

		private readonly object nextHandler = new object();

		public ActivatorContextConditionInfo()
		{
		}

		public MenuListNode KvmFunctionsBranch
		{
			get
			{
				// The lock ensures that concurrent first reads build the tree only once. Every
				// later read returns the same cached tree.
				lock (nextHandler)
				{
					if (currentWindow == null)
					{
						ReduceOutline();
					}
					return currentWindow;
				}
			}
		}

		private FunctionMenuListNode ToggleNode(AssignerRegularity activeManager, int wrapperSet, string outputDisposed, string optionsCollection, string windowHeader)
		{
			// For example, "UserPc1" and "Left" give the function name "CallUserPc1ToLeft". The
			// user number becomes the item's regular, and the index is always 0.
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(windowHeader, "Call" + outputDisposed + "To" + optionsCollection, activeManager, wrapperSet, 0, AssignerFunctionLocation.Toolbar, false, null, null, windowHeader));
		}

		private MenuListNode HidePlugin(string activeManager, AssignerRegularity wrapperSet, int outputDisposed)
		{
			MenuListNode d = UnregisterRegistry(activeManager);
			d.AddChild(ToggleNode(wrapperSet, outputDisposed, "UserPc1", "Left", activeManager + ": PC1 to L"));
			d.AddChild(ToggleNode(wrapperSet, outputDisposed, "UserPc1", "Right", activeManager + ": PC1 to R"));
			d.AddChild(ToggleNode(wrapperSet, outputDisposed, "UserPc2", "Left", activeManager + ": PC2 to L"));
			d.AddChild(ToggleNode(wrapperSet, outputDisposed, "UserPc2", "Right", activeManager + ": PC2 to R"));
			d.AddChild(ToggleNode(wrapperSet, outputDisposed, "AuxInput", "Left", activeManager + ": Aux to L"));
			d.AddChild(ToggleNode(wrapperSet, outputDisposed, "AuxInput", "Right", activeManager + ": Aux to R"));
			d.AddChild(ToggleNode(wrapperSet, outputDisposed, "KeyboardAndMouse", "UserPc1", activeManager + ": Ext KB & M to PC1"));
			return d;
		}

		private void ReduceOutline()
		{
			// The field must be set before the AddChild calls below, because they read it back
			// through the property. The property's lock is reentrant on the same thread, and the
			// field is no longer null, so those reads do not rebuild the tree.
			currentWindow = UnregisterRegistry("KVM Functions");

			KvmFunctionsBranch.AddChild(HidePlugin("User 1", AssignerRegularity.AssKvmUse, 1));
			KvmFunctionsBranch.AddChild(HidePlugin("User 2", AssignerRegularity.AssKvmUse, 2));
			KvmFunctionsBranch.AddChild(HidePlugin("User 3", AssignerRegularity.AssKvmUse, 3));
		}
	}
}
