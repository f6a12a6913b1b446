/*
 * Lazily builds and caches a "KVM Functions" menu tree with one sub-branch per user, each holding
 * seven press-and-hold call functions. The first read of KvmFunctionsBranch builds the tree under
 * syncRoot, and later reads return the same cached node. BuildKvmFunctionsBranch makes a branch
 * for users 1 to 3 and passes the user number as the regular. CreateUserBranch fills each branch
 * through CreateKvmCallNode.
 */
namespace ViewModel
{
	internal sealed class AssistantDictionaryMemoryResolver : MenuItemAttributeMemoryResolver
	{
		/// <summary>
		/// Null until the first read of KvmFunctionsBranch and never reset afterwards, so the tree
		/// is built once per instance.
		/// </summary>
		private PRIRORA.UIFramework.MenuListNode kvmFunctionsNode;

		private readonly object syncRoot = new object();

		public PRIRORA.UIFramework.MenuListNode KvmFunctionsBranch
		{
			get
			{
				lock (syncRoot)
				{
					if (kvmFunctionsNode == null)
					{
						this.BuildKvmFunctionsBranch();
					}
					return kvmFunctionsNode;
				}
			}
		}

		public AssistantDictionaryMemoryResolver()
		{
		}

		/// <summary>
		/// Derives the function name from its parts, so source "UserPc2" and destination "Right"
		/// give "CallUserPc2ToRight". The index is always 0, and displayName is passed both as the
		/// item text and as the last argument.
		/// </summary>
		private PRIRORA.UIFramework.FunctionMenuListNode CreateKvmCallNode(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, string source, string destination, string displayName)
		{
			return new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(displayName, string.Concat("Call", source, "To", destination), regularity, regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.kFunctionPressAndHold, false, null, null, displayName));
		}

		private PRIRORA.UIFramework.MenuListNode CreateUserBranch(string userName, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular)
		{
			// Each user branch gets six PC or Aux calls to Left or Right, then one
			// keyboard-and-mouse call to UserPc1, named for example "User 2: PC1 to L".
			PRIRORA.UIFramework.MenuListNode menuListNode = MenuItemAttributeMemoryResolver.DisposeBitmap(userName);
			menuListNode.AddChild(this.CreateKvmCallNode(regularity, regular, "UserPc1", "Left", string.Concat(userName, ": PC1 to L")));
			menuListNode.AddChild(this.CreateKvmCallNode(regularity, regular, "UserPc1", "Right", string.Concat(userName, ": PC1 to R")));
			menuListNode.AddChild(this.CreateKvmCallNode(regularity, regular, "UserPc2", "Left", string.Concat(userName, ": PC2 to L")));
			menuListNode.AddChild(this.CreateKvmCallNode(regularity, regular, "UserPc2", "Right", string.Concat(userName, ": PC2 to R")));
			menuListNode.AddChild(this.CreateKvmCallNode(regularity, regular, "AuxInput", "Left", string.Concat(userName, ": Aux to L")));
			menuListNode.AddChild(this.CreateKvmCallNode(regularity, regular, "AuxInput", "Right", string.Concat(userName, ": Aux to R")));
			menuListNode.AddChild(this.CreateKvmCallNode(regularity, regular, "KeyboardAndMouse", "UserPc1", string.Concat(userName, ": Ext KB & M to PC1")));
			return menuListNode;
		}

		/// <summary>
		/// Must run inside the getter's lock. The field is assigned first, so the
		/// KvmFunctionsBranch reads below re-enter the lock (Monitor is reentrant) and return the
		/// new node instead of calling this method again.
		/// </summary>
		private void BuildKvmFunctionsBranch()
		{
			this.kvmFunctionsNode = MenuItemAttributeMemoryResolver.DisposeBitmap("KVM Functions");
			this.KvmFunctionsBranch.AddChild(this.CreateUserBranch("User 1", PRIRORA.NetworkTypes.AssignerRegularity.gUserKeyMap, 1));
			this.KvmFunctionsBranch.AddChild(this.CreateUserBranch("User 2", PRIRORA.NetworkTypes.AssignerRegularity.gUserKeyMap, 2));
			this.KvmFunctionsBranch.AddChild(this.CreateUserBranch("User 3", PRIRORA.NetworkTypes.AssignerRegularity.gUserKeyMap, 3));
		}
	}
}
