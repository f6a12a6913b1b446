/*
 * Builds a lazily cached "KVM Functions" menu with three user submenus, each holding seven items
 * whose labels start with the user name. Each user submenu addresses
 * KeyboardVideoMouseSwitcherUser with the user number 1 to 3 as its regular.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

using PRIRORA.UIFramework;

namespace ViewModel
{
	internal class VectorStackConditionSet : FunctionCollectionConditionSet
	{
		private MenuListNode kvmFunctionsMenu;
		private readonly object syncObjectLock = new Object();

		public VectorStackConditionSet()
		{
		}

		/// <summary>
		/// Built under the lock on first read; the node is then reused for every later read.
		/// </summary>
		public MenuListNode KvmFunctionsBranch
		{
			get
			{
				lock (syncObjectLock)
				{
					if (kvmFunctionsMenu == null)
					{
						BuildKvmFunctions();
					}
					return kvmFunctionsMenu;
				}
			}
		}

		private void BuildKvmFunctions()
		{
			// The field must be set before the AddChild calls, because they go through
			// KvmFunctionsBranch. While the field is null, that property would call
			// BuildKvmFunctions again on the same thread and recurse without end.
			kvmFunctionsMenu = AttachStub("KVM Functions");
			KvmFunctionsBranch.AddChild(BuildKvmUserMenu("User 1", AssignerRegularity.KeyboardVideoMouseSwitcherUser, 1));
			KvmFunctionsBranch.AddChild(BuildKvmUserMenu("User 2", AssignerRegularity.KeyboardVideoMouseSwitcherUser, 2));
			KvmFunctionsBranch.AddChild(BuildKvmUserMenu("User 3", AssignerRegularity.KeyboardVideoMouseSwitcherUser, 3));
		}

		/// <summary>
		/// keyBracket is passed as the regular of every item, and each label is pathName plus a
		/// suffix, for example "User 2: PC1 to L".
		/// </summary>
		private MenuListNode BuildKvmUserMenu(string pathName, AssignerRegularity pathContainer, int keyBracket)
		{
			MenuListNode pathHost = AttachStub(pathName);

			pathHost.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathName + ": PC1 to L", "CallUserPc1ToLeft", pathContainer, keyBracket, 0, AssignerFunctionLocation.EventorAssignerDialog, false, null, null, null)));
			pathHost.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathName + ": PC1 to R", "CallUserPc1ToRight", pathContainer, keyBracket, 0, AssignerFunctionLocation.EventorAssignerDialog, false, null, null, null)));
			pathHost.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathName + ": PC2 to L", "CallUserPc2ToLeft", pathContainer, keyBracket, 0, AssignerFunctionLocation.EventorAssignerDialog, false, null, null, null)));
			pathHost.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathName + ": PC2 to R", "CallUserPc2ToRight", pathContainer, keyBracket, 0, AssignerFunctionLocation.EventorAssignerDialog, false, null, null, null)));
			pathHost.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathName + ": Aux to L", "CallAuxInputToLeft", pathContainer, keyBracket, 0, AssignerFunctionLocation.EventorAssignerDialog, false, null, null, null)));
			pathHost.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathName + ": Aux to R", "CallAuxInputToRight", pathContainer, keyBracket, 0, AssignerFunctionLocation.EventorAssignerDialog, false, null, null, null)));
			pathHost.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(pathName + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", pathContainer, keyBracket, 0, AssignerFunctionLocation.EventorAssignerDialog, false, null, null, null)));

			return pathHost;
		}
	}
}
