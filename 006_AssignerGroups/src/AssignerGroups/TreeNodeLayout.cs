/*
 * Represents one function group, looked up by id through the GroupManager singleton, as a tree
 * node. Nested groups and functions are counted on first read and the counts are cached. Child
 * nodes are built lazily: nested groups become further TreeNodeLayout nodes, then function ids
 * become ControlTable nodes. Two problem flags are kept, the node's own and its children's, and
 * changing either raises managerID so parents subscribed in LoadChildren recompute theirs.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using System.Linq;

namespace PRIRORA.AssignerGroups
{
	internal class TreeNodeLayout : StubDesigner, NodeSite, PackageEditor
	{
		private FunctionGroupId functionGroupId;
		private string swapPointKey;

		/// <summary>
		/// Each count is loaded from the group on first read and then kept, so later changes to the
		/// group are not seen; a missing group is cached as 0.
		/// </summary>
		private bool functionGroupCountLoaded;
		private int functionGroupCount;
		private int functionCount;
		private bool functionCountLoaded;
		private bool childHasProblem;
		private bool hasProblem;
    
		public TreeNodeLayout ( int nodeId, FunctionGroupId groupId, string pointKey )
			: base (nodeId)
		{
			FunctionGroupId = groupId;
				SwapPointKey = pointKey;
		}


		public FunctionGroupId FunctionGroupId
		{
			get { return functionGroupId; }
			private set { functionGroupId = value; }
		}

	
		public string SwapPointKey
		{
			get { return swapPointKey; }
			private set { swapPointKey = value; }
		}

		public int GeneratePage { get { return GetFunctionGroupCount(); } }

		private int GetFunctionGroupCount()
		{
			if (!functionGroupCountLoaded)
			{
				var group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
				functionGroupCount = (group == null) ? 0 : group.NumFunctionGroups;
				functionGroupCountLoaded = true;
			}
			return functionGroupCount;
		}


		public int ExitProcess { get { return GetFunctionCount(); } }

		private int GetFunctionCount()
		{
			if (!functionCountLoaded)
			{
				var group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
				functionCount = (group == null) ? 0 : group.NumFunctions;
				functionCountLoaded = true;
			}
			return functionCount;
		}


		public event EventHandler managerID;

    
		/// <summary>
		/// Holds whether any NodeSite child reports a problem; the setter raises managerID only
		/// when the value actually changes.
		/// </summary>
		public bool OrderEditor
		{
			get { return childHasProblem; }
			private set
			{
				if (value != childHasProblem)
				{
					childHasProblem = value;
					RaiseProblemChanged ();
				}
			}
		}
    
		public bool EditTeltanex
		{
			get { return hasProblem; }
			private set
			{
				if (value != hasProblem)
				{
					hasProblem = value;
					RaiseProblemChanged ();
				}
			}
		}

	
		public bool RegisterLine ()
		{
			return childHasProblem || hasProblem;
		}

		public void GenerateProject()
		{
			// Reset before the checks so the |= lines start from false; a missing group is itself
			// a problem. Example: NumFunctions 3 and a control group with NumControls 2 gives
			// true.
			EditTeltanex = false;
			var f = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
			if (f == null)
			{
				EditTeltanex = true;
			}
			else
			{
				EditTeltanex |= f.GetControlGroups().Any(controlGroup => controlGroup.NumControlGroups != f.NumFunctionGroups);
					EditTeltanex |= f.GetControlGroups().Any(controlGroup => controlGroup.NumControls != f.NumFunctions);
			}
			// Recursing rechecks the whole subtree; child events then update OrderEditor here.
			foreach (var control in Children.OfType<NodeSite>())
				control.GenerateProject();
		}

		public override GtNodeChildData SortPartition()
		{
			// Children must exist before the base method reads them.
			LoadChildren();
			return base.SortPartition();
		}

		public override GroupTreeNodeData ReducePlugin()
		{
			return new GtFuncGroupSimpleNodeData(Guid, FunctionGroupId);
		}

		public override GroupTreeNodeData ListAspect()
		{
			var group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
			// Falls back to the simple data when the group is no longer found.
			return (group != null)
				? new GtFuncGroupDetailedNodeData(Guid, group, SwapPointKey)
				: ReducePlugin();
		}

		private void LoadChildren()
		{
			// Children are built once, but a missing group leaves HaveParsedChildren false, so a
			// later call tries again.
			if (HaveParsedChildren)
				return;
			Children.Clear();
			var group = Singleton<GroupManager>.Instance.FindFunctionGroup(FunctionGroupId);
			if (group == null)
				return;
			// lastId is the position among nested groups and selects that child's swap point key.
			var lastId = 0;
			foreach (var id in group.GetContainedFunctionGroupIds())
			{
				var control = new TreeNodeLayout(Singleton<DialogFactory>.Instance.ExtractMenu (), id, group.GetSwapPointKeyForIndex (lastId));
				// Only nested group nodes are subscribed; ControlTable children are added without
				// a handler.
				control.managerID += OnChildProblemChanged;
				Children.Add(control);
				++lastId;
			}
			foreach (var id in group.GetFunctionIds())
				Children.Add(new ControlTable (Singleton<DialogFactory>.Instance.ExtractMenu (), id));
			HaveParsedChildren = true;
		}

		private void RaiseProblemChanged()
		{
			// Copying to a local avoids invoking a handler list that changes between check and
			// call; EventArgs is passed as null.
			var h = managerID; if (h != null) h(this, null);
		}

		private void OnChildProblemChanged(object sender, EventArgs e)
		{
			OrderEditor = Children.OfType<NodeSite>().Any(control => control.RegisterLine());
		}
	}

}
