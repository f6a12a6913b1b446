using System.Collections.Generic;
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	/// <summary>
	/// AGTree node which represents either a functiongroup or a controlgroup.
	/// </summary>
	class ConditionProvider : AssemblyTree, BuilderScope, ConfigToken
	{
		private List<FunctionGroupId> functionGroupIds;		// list of ids of function/controlgroups bundled into this node
		private string name;								// name of the bundled function/controlgroups or "*multiple*"/"*none*"
		private HashSet<AssignerRegularity> regularities;		// set of adreg or empty;
		private HashSet<int> regulars;			// adreg for each group bundled into this node
		private HashSet<int> indices;		// group index of each group bundled into this node

		private bool idCalculated;
		private int id;
		private bool indexIdCalculated;
		private int indexId;
		private bool hasDifference;
		private bool childHasDifference;
		private PaneSet unfoldPoint;

		/// <summary>
		/// Create a node for the given FunctionGroups
		/// </summary>
		public ConditionProvider(int nodeId, IEnumerable<FunctionGroupId> groupIds) : base(nodeId)
		{
			Setup(groupIds);
		}

		/// <summary> List of FunctionGroup Ids found in this node </summary>
		public List<FunctionGroupId> FunctionGroupIds { get { return functionGroupIds; } private set { functionGroupIds = value; } }

		/// <summary> Function group name or "*multiple*" </summary>
		public string Name { get { return name; } private set { name = value; } }

		/// <summary> Adreg assigned to the group or "*multiple*" </summary>
		public HashSet<AssignerRegularity> Regularities { get { return regularities; } private set { regularities = value; } }

		/// <summary> Number of adregs configured into the functiongroup or "*multiple*" </summary>
		public HashSet<int> Regulars { get { return regulars; } private set { regulars = value; } }

		/// <summary> Index of the group or "*multiple*" </summary>
		public HashSet<int> Indices { get { return indices; } private set { indices = value; } }

		/// <summary>
		/// An unique id for this node.
		/// This is generated from the Adreg and/or the index of the groups in this node.
		/// This is required so "multiple" nodes always are identified the same way.
		/// </summary>
		public int ChangeBuilder
		{
			get
			{
				return CalculateId();
			}
		}

		/// <summary>
		/// Cached after the first call, so a node's id never changes once computed, even if its
		/// children are later rebuilt.
		/// </summary>
		private int CalculateId()
		{
			if (!idCalculated)
			{
				// Unfold so Regularities / Indicies is filled.
				Unfold();
				List<ConfigToken> e = Children.OfType<ConfigToken>().ToList();
				if (e.Count > 0)
				{
					// Ties in count are resolved by OrderByDescending being stable, so the id of
					// whichever child comes first in Children wins; children are added in sorted
					// key order, which keeps the result repeatable.
					IOrderedEnumerable<IGrouping<int, int>> h = e
						// By giving all child nodes a ID based on Regularities and Indicies we can find the most common node type.
						// This is  required to set the same guid to identical "multiple" nodes. This will keep their collapsed state when
						// a tree is updated.
						.Select(node => node.ChangeBuilder).GroupBy(childId => childId)
						// Order by descending number of similar nodes.
						.OrderByDescending(group => group.Count());
					// Serialize by id of most common node.
					id = h.First().Key;
				}
				else
				{
					// No children (yet) serialize by default (0);
					id = 0;
				}
				// A leaf child answers ChangeBuilder from its own data, so this recursion ends at
				// leaves; for example, children with ids 5, 5, 7 give this node id 5.
				idCalculated = true;
			}
			return id;
		}

		public int FindDockingPane
		{
			get
			{
				return CalculateIndexId();
			}
		}

		/// <summary>
		/// Same scheme as CalculateId but over FindDockingPane, cached separately so the two values
		/// can differ.
		/// </summary>
		private int CalculateIndexId()
		{
			if (!indexIdCalculated)
			{
				// Unfold so Regularities / Indicies is filled.
				Unfold();
				List<ConfigToken> e = Children.OfType<ConfigToken>().ToList();
				if (e.Count > 0)
				{
					IOrderedEnumerable<IGrouping<int, int>> h = e
						// By giving all child nodes a ID based on Regularities and Indicies we can find the most common node type.
						// This is  required to set the same guid to identical "multiple" nodes. This will keep their collapsed state when
						// a tree is updated.
						.Select(node => node.FindDockingPane)
						.GroupBy(childId => childId)
						// Order by descending number of similar nodes.
						.OrderByDescending(group => group.Count());
					// Deserialize by id of most common node.
					indexId = h.First().Key;
				}
				else
				{
					// No children (yet) deserialize by default (0);
					indexId = 0;
				}
				indexIdCalculated = true;
			}
			return indexId;
		}

		public event EventHandler dataHandle;

		public bool AttachControl
		{
			get { return hasDifference; }
			set
			{
				if (value != hasDifference)
				{
					hasDifference = value;
					RaiseChanged();
				}
			}
		}

		public bool SelectMemory
		{
			get { return childHasDifference; }
			private set
			{
				if (value != childHasDifference)
				{
					childHasDifference = value;
					RaiseChanged();
				}
			}
		}

		public bool SortPackage()
		{
			return hasDifference || childHasDifference;
		}

		/// <summary>
		/// Updates the state of the node to reflect the state of its children
		/// </summary>
		public void IncreaseProject()
		{
			// Reset first so the flag only reflects the current children; setting it raises the
			// change event only when the value actually flips.
			AttachControl = false;
			Unfold();
			List<ConfigToken> e = Children.OfType<ConfigToken>().ToList();
			// A single child cannot differ from anything, so differences are only checked with two
			// or more children.
			if (e.Count > 1)
			{
				int firstId = e[0].ChangeBuilder;
				// Differences in id would imply Regularities differece.
				AttachControl |= e.Any(node => node.ChangeBuilder != firstId);
				int firstIndexId = e[0].FindDockingPane;
				// Differences in id would imply Indicies difference.
				AttachControl |= e.Any(node => node.FindDockingPane != firstIndexId);
			}

			// Recurses into every child, so calling this on the root refreshes the whole subtree.
			foreach (BuilderScope child in Children.OfType<BuilderScope>())
			{
				child.IncreaseProject();
			}
		}

		public override GtNodeChildData FormatAssistant()
		{
			Unfold();
			return base.FormatAssistant();
		}

		public override GroupTreeNodeData JoinEditor()
		{
			return new GtFuncGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
		}

		/// <summary>
		/// Sets up the node and sets the name
		/// </summary>
		private void Setup(IEnumerable<FunctionGroupId> groupIds)
		{
			// Materialized once so repeated enumeration in the checks below sees the same ids.
			FunctionGroupIds = groupIds.ToList();
			UnfoldPoint = PaneSet.None;

			// With no ids the sets stay null and UnfoldPoint stays None, so Unfold adds no
			// children.
			if (FunctionGroupIds.Count == 0)
			{
				Name = "*none*";
				return;
			}

			FunctionGroupId firstId = FunctionGroupIds.First();
			if (FunctionGroupIds.All(groupId => groupId.Name == firstId.Name))
			{
				// Only do this since we cannot rename a Functiongroup, and we even can add/take away functions:
				Name = firstId.Name;
			}
			else
			{
				// The first dimension that differs decides how the node unfolds; the order is
				// Name, Regularity, Regular, then Index.
				Name = "*multiple*";
				UnfoldPoint = PaneSet.Name;
			}

			if (FunctionGroupIds.All(groupId => groupId.Regularity == firstId.Regularity))
			{
				// A set holding one value means all groups agree; more values mean the node spans
				// several.
				Regularities = new HashSet<AssignerRegularity>() { firstId.Regularity };
			}
			else
			{
				Regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(groupId => groupId.Regularity));
				if (UnfoldPoint == PaneSet.None)
				{
					UnfoldPoint = PaneSet.Regularity;
				}
			}

			if (FunctionGroupIds.All(groupId => groupId.Regular == firstId.Regular))
			{
				Regulars = new HashSet<int>() { firstId.Regular };
			}
			else
			{
				Regulars = new HashSet<int>(FunctionGroupIds.Select(groupId => groupId.Regular));
				if (UnfoldPoint == PaneSet.None)
				{
					UnfoldPoint = PaneSet.Regular;
				}
			}

			if (FunctionGroupIds.All(groupId => groupId.Index == firstId.Index))
			{
				Indices = new HashSet<int>() { firstId.Index };
			}
			else
			{
				Indices = new HashSet<int>(FunctionGroupIds.Select(groupId => groupId.Index));
				// Reached only when name, regularity and regular count are all equal, so each
				// remaining group is told apart by index alone.
				if (UnfoldPoint == PaneSet.None)
				{
					UnfoldPoint = PaneSet.Index;
				}
			}
		}

		/// <summary>
		/// Expands a 'multiple' node to show its "multiple" dimension nodes (Adreg, Name etc.);
		/// </summary>
		private void Unfold()
		{
			// Children are rebuilt only while HaveParsedChildren is false; for None the switch
			// does nothing.
			if (!HaveParsedChildren)
			{
				switch (UnfoldPoint)
				{
					case PaneSet.Name:
						Children.Clear();
						List<string> z = new HashSet<string>(FunctionGroupIds.Select(groupId => groupId.Name)).ToList();
						z.Sort();
						// Each distinct value becomes one child: a lone group as a leaf, several
						// as a nested node that unfolds further on its own next dimension.
						foreach (List<FunctionGroupId> i in z.Select(GetIdsByName))
						{
							if (i.Count == 1)
							{
								SolutionEventArgs j = new SolutionEventArgs(Singleton<GroupDebugger>.Instance.LoadAssembly(), i[0], string.Empty);
								// Subscribing lets difference flags from a child bubble up through
								// OnChildChanged.
								j.dataHandle += new EventHandler(OnChildChanged);
								Children.Add(j);
							}
							else
							{
								ConditionProvider k = new ConditionProvider(Singleton<GroupDebugger>.Instance.LoadAssembly(), i);
								k.dataHandle += new EventHandler(OnChildChanged);
								Children.Add(k);
							}
						}
						break;
					case PaneSet.Regularity:
						Children.Clear();
						List<AssignerRegularity> ac = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(groupId => groupId.Regularity)).ToList();
						ac.Sort();
						foreach (List<FunctionGroupId> l in ac.Select(GetIdsByRegularity))
						{
							if (l.Count == 1)
							{
								SolutionEventArgs m = new SolutionEventArgs(Singleton<GroupDebugger>.Instance.LoadAssembly(), l[0], string.Empty);
								m.dataHandle += new EventHandler(OnChildChanged);
								Children.Add(m);
							}
							else
							{
								ConditionProvider n = new ConditionProvider(Singleton<GroupDebugger>.Instance.LoadAssembly(), l);
								n.dataHandle += new EventHandler(OnChildChanged);
								Children.Add(n);
							}
						}
						break;
					case PaneSet.Regular:
						Children.Clear();
						List<int> af = new HashSet<int>(FunctionGroupIds.Select(groupId => groupId.Regular)).ToList();
						af.Sort();
						foreach (List<FunctionGroupId> o in af.Select(GetIdsByRegular))
						{
							if (o.Count == 1)
							{
								SolutionEventArgs p = new SolutionEventArgs(Singleton<GroupDebugger>.Instance.LoadAssembly(), o[0], string.Empty);
								p.dataHandle += new EventHandler(OnChildChanged);
								Children.Add(p);
							}
							else
							{
								ConditionProvider q = new ConditionProvider(Singleton<GroupDebugger>.Instance.LoadAssembly(), o);
								q.dataHandle += new EventHandler(OnChildChanged);
								Children.Add(q);
							}
						}
						break;
					case PaneSet.Index:
						Children.Clear();
						SortedList<int, FunctionGroupId> r = new SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);
						foreach (FunctionGroupId t in FunctionGroupIds)
						{
							// SortedList.Add throws on a repeated key, so two groups with the same
							// index in one node would throw here.
							r.Add(t.Index, t);
						}
						foreach (KeyValuePair<int, FunctionGroupId> v in r)
						{
							SolutionEventArgs w = new SolutionEventArgs(Singleton<GroupDebugger>.Instance.LoadAssembly(), v.Value, string.Empty);
							w.dataHandle += new EventHandler(OnChildChanged);
							Children.Add(w);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Recomputed from all children rather than the sender, so the flag clears once no child
		/// reports a difference.
		/// </summary>
		private void OnChildChanged(object sender, EventArgs args)
		{
			SelectMemory = Children.OfType<BuilderScope>().Any(child => child.SortPackage());
		}

		private void RaiseChanged()
		{
			// Copied to a local so a handler removed between the null check and the call cannot
			// cause a null invocation.
			EventHandler e = dataHandle;
			if (e != null)
			{
				// Handlers receive null event args.
				e(this, null);
			}
		}

		private PaneSet UnfoldPoint { get { return unfoldPoint; } set { unfoldPoint = value; } }
		private enum PaneSet
		{
			None, Name, Regularity, Regular, Index
		}

		private List<FunctionGroupId> GetIdsByName(string groupName)
		{
			return FunctionGroupIds.Where(groupId => groupId.Name == groupName).ToList();
		}

		private List<FunctionGroupId> GetIdsByRegularity(AssignerRegularity regularity)
		{
			return FunctionGroupIds.Where(groupId => groupId.Regularity == regularity).ToList();
		}

		private List<FunctionGroupId> GetIdsByRegular(int regular)
		{
			return FunctionGroupIds.Where(groupId => groupId.Regular == regular).ToList();
		}
	}
}
