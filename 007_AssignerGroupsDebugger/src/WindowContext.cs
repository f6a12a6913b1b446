using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	/// <summary>
	/// AGTree node which represents the root node of a GroupTree
	/// </summary>
	class WindowContext : TemplateEditor
	{
		RootNodeType rootNodeType;

		public WindowContext(RootNodeType nodeType)
		{
			RootNodeType = nodeType;
		}

		private RootNodeType RootNodeType { get { return rootNodeType; } set { rootNodeType = value; } }

		/// <summary>
		/// Forwards to the debugger with the root type fixed at construction.
		/// </summary>
		public void ChangeMemory()
		{
			Singleton<GroupDebugger>.Instance.InsertTreeNode(RootNodeType);
		}
	}
}
