namespace AssignerGroups.Debugger
{
	using PRIRORA.AssignerGroups;
	using PRIRORA.UtilsLib;

	/// <summary>Request that opens a node in the group debugger.</summary>
	internal class DomainInvoker : DatabaseAttribute
	{
		private RootNodeType _rootNodeType;
		private int _nodeGuid;

		/// <summary>
		/// <c>DomainInvoker</c> constructor
		/// </summary>
		/// <param name="a_rootNodeType">Root type of the node</param>
		/// <param name="a_nodeGuid">Guid of the node</param>
		public DomainInvoker(RootNodeType a_rootNodeType, int a_nodeGuid)
		{
			// Root type and id are captured once; publishing later uses these values unchanged.
			RootNodeType = a_rootNodeType;
			NodeGuid = a_nodeGuid;
		}

		private RootNodeType RootNodeType
		{
			get { return _rootNodeType; }
			set { _rootNodeType = value; }
		}

		private int NodeGuid
		{
			get { return _nodeGuid; }
			set { _nodeGuid = value; }
		}

		public void PublishSelection()
		{
			// Opening goes through the same shared debugger instance as hiding, so requests from
			// any queue act on one view.
			Singleton<GroupDebugger>.Instance.OpenSolution(RootNodeType, NodeGuid);
		}
	}
}
