#region usings

using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

#endregion
namespace AssignerGroups.Debugger
{
	//Summary child node wich is independent of position within tree
	internal class PackageStream
	{
		// Private members
		private int _guid;
		private List<PackageStream> _children;
		private bool _bHaveParsedChildren;

		/// <summary>
		/// <c>PackageStream</c> constructor
		/// </summary>
		/// <param name="a_guid">Guid of the node data</param>
		public PackageStream(int a_guid)
		{
			Guid = a_guid;
			Children = new List<PackageStream>();
			// Starts unparsed; nothing here sets it to true.
			HaveParsedChildren = false;
		}

		#region Get/Set

		/// <summary>
		/// <c>Guid</c> of the node data 
		/// </summary>
		public int Guid 
		{
			get { return _guid; }
			private set { _guid = value; }
		}

		/// <summary>
		/// Enumeration of children nodes stored in the tree
		/// </summary>
		public List<PackageStream> Children 
		{
			get { return _children; }
			private set { _children = value; }
		}

		/// <summary>
		/// Indicates whether or not this node's child enumeration has been
		/// parsed.
		/// </summary>
		protected bool HaveParsedChildren
		{
			get { return _bHaveParsedChildren; }
			set { _bHaveParsedChildren = value; }
		}
		#endregion
		#region Public Methods


		/// <summary>
		/// Insert a new <c>PackageStream</c> into the tree.
		/// </summary>
		/// <param name="aNode">Item to be inserted.</param>
		public void ReplacePath(PackageStream aNode)
		{
			// No check for duplicates or for the node already sitting elsewhere, so the same node
			// can appear under several parents.
			Children.Add(aNode);
		}

		/// <summary>
		/// Find a child <c>PackageStream</c> with the specified Guid.
		/// </summary>
		/// <param name="aGuid">Guid of child to find.</param>
		/// <returns>Child node, or null.</returns>
		public PackageStream InsertFunction(int aGuid)
		{
			// The search checks this node before its children, so the node itself is found first
			// when ids repeat.
			if (Guid == aGuid)
				return this;

			// Depth-first, in insertion order: with duplicate ids the first match in that order
			// wins. An id absent from the whole subtree gives null.
			foreach(PackageStream node in Children)
			{
				PackageStream finding = node.InsertFunction(aGuid);
				if (finding != null)
					return finding;
			}
			return null;
		}

		/// <summary>
		/// Returns a new <c>GtNodeChildData</c> with the node's Guid and a Children
		/// enumeration containing the childrens' data.
		/// </summary>
		/// <returns></returns>
		public virtual GtNodeChildData CloseActivator()
		{
			// Only direct children are included, each as a flat item with just its id;
			// grandchildren are not walked. Select is lazy, so the children list is read when the
			// result is enumerated.
			return new GtNodeChildData(Guid,
				Children.Select(node => node.AttachSolution()));
		}

		/// <summary>
		/// Creates a new item and returns <c>GroupTreeNodeData</c>
		/// </summary>
		/// <returns></returns>
		public virtual GroupTreeNodeData AttachSolution()
		{
			return new GroupTreeNodeData(Guid);
		}

		/// <summary>
		/// Overridable method to create a new <c>GroupTreeNodeData</c>.
		/// </summary>
		/// <returns></returns>
		public virtual GroupTreeNodeData ClearOptions()
		{
			// Without an override this gives exactly the same result as the single-node data
			// method.
			return AttachSolution();
		}
		#endregion
	}
}
