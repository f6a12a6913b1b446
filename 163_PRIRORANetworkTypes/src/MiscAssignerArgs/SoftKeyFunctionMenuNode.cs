/*
 * Builds a tree of soft-key menu items and flattens it. ExtractItems walks the nodes lazily and
 * depth-first, yielding each node's item before its children's items. It skips null items and
 * items whose name is empty, but it still descends into their children. For example, a nameless
 * root with children A and B, where B has child C, yields A, B, C.
 */
using System.Collections.Generic;
using System.ServiceModel;


namespace PRIRORA.NetworkTypes.MiscAssignerArgs
{
	public class SoftKeyFunctionMenuNode
	{
		SoftKeyFunctionMenuItem m_item;
		List<SoftKeyFunctionMenuNode> m_children;

		public SoftKeyFunctionMenuNode(SoftKeyFunctionMenuItem item)
		{
			m_item = item;
			m_children = new List<SoftKeyFunctionMenuNode> ();
		}

		public SoftKeyFunctionMenuItem Item
		{
			get	{ return m_item; }
		}

		public List<SoftKeyFunctionMenuNode> Children 
		{
			get {return m_children;}
		}

		public void AddChild(SoftKeyFunctionMenuNode child)
		{
			m_children.Add (child);
		}
	}

	public static class SoftKeyExtensions
	{
		public static IEnumerable<SoftKeyFunctionMenuItem> ExtractItems( this IEnumerable<SoftKeyFunctionMenuNode> nodes)
		{
			foreach (var node in nodes)
			{
				if (node.Item != null) 
				{
					if (node.Item.Name != string.Empty) 
					{
						yield return node.Item;
					}
				}
				if (node.Children.Count != 0) 
				{
					foreach (var item in node.Children.ExtractItems()) 
					{
						yield return item;
					}
				}
			}
		}
	}
}
