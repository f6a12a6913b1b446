/*
 * Builds, on first request, a "KVM Functions" menu tree with one branch for each of users 1 to 3,
 * and each branch holds seven soft-key function items. The KvmFunctionsBranch getter creates the
 * tree under a lock and caches it in a field, so every later read returns the same root node.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	/// <summary>
	/// These provide/define lists of AssignerTargFunction's used in toolboxes.
	/// </summary>
	internal class AspectStackToolboxSite : DeviceTableToolboxSite
	{

		#region Variables

        private readonly object syncRoot = new object();
        /// <summary>
        /// Null until the getter first runs; after that it holds the cached root.
        /// </summary>
        MenuListNode kvmFunctionsBranch;	

		#endregion //Variables

		public AspectStackToolboxSite()
		{
		}

		#region Toolbox landmarks
		/// <summary>
		/// Gets kvmFunctionsBranch.
		/// </summary>
		public MenuListNode KvmFunctionsBranch
		{
			get
			{
                lock (syncRoot)
                {
                    if (kvmFunctionsBranch == null)
                    {
                        CreateKvmFunctionsBranch();
                    }
                    return kvmFunctionsBranch;
                }
			}
		}
		

		void CreateKvmFunctionsBranch()
		{
			// The field is assigned before the property is read below, so the getter finds it
			// non-null and returns it instead of building again. The getter's lock is already held
			// by this thread, and C# locks are re-entrant, so these nested reads do not block.
			this.kvmFunctionsBranch = ToggleDomain( "KVM Functions");
            this.KvmFunctionsBranch.AddChild(BuildUserBranch("User 1", AssignerRegularity.KvmSystemMemberId, 1));
            this.KvmFunctionsBranch.AddChild(BuildUserBranch("User 2", AssignerRegularity.KvmSystemMemberId, 2));
            this.KvmFunctionsBranch.AddChild(BuildUserBranch("User 3", AssignerRegularity.KvmSystemMemberId, 3));
		}

        /// <summary>
        /// All seven items share the given regularity and userData, so the same function names are
        /// told apart by user number. The label prefixes each item's text, giving for example "User
        /// 2: PC1 to L".
        /// </summary>
        MenuListNode BuildUserBranch(string label, AssignerRegularity regularity, int userData)
        {
            MenuListNode menuListNode = ToggleDomain( label );
            menuListNode.AddChild(new FunctionMenuListNode( new SoftKeyFunctionMenuItem(label + ": PC1 to L" , "CallUserPc1ToLeft" , regularity , userData )));
            menuListNode.AddChild(new FunctionMenuListNode( new SoftKeyFunctionMenuItem(label + ": PC1 to R" , "CallUserPc1ToRight" , regularity , userData )));
            menuListNode.AddChild(new FunctionMenuListNode( new SoftKeyFunctionMenuItem(label + ": PC2 to L" , "CallUserPc2ToLeft" , regularity , userData )));
            menuListNode.AddChild(new FunctionMenuListNode( new SoftKeyFunctionMenuItem(label + ": PC2 to R" , "CallUserPc2ToRight" , regularity , userData )));
            menuListNode.AddChild(new FunctionMenuListNode( new SoftKeyFunctionMenuItem(label + ": Aux to L" , "CallAuxInputToLeft" , regularity , userData )));
            menuListNode.AddChild(new FunctionMenuListNode( new SoftKeyFunctionMenuItem(label + ": Aux to R" , "CallAuxInputToRight" , regularity , userData )));
            menuListNode.AddChild(new FunctionMenuListNode( new SoftKeyFunctionMenuItem(label + ": Ext KB & M to PC1" , "CallKeyboardAndMouseToUserPc1" , regularity , userData )));
            return menuListNode;
        }
		#endregion //Toolbox landmarks
    }
}
