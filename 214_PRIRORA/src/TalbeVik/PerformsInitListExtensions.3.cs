using System.Collections.Generic;
using PRIRORA.TalbeVik;


namespace PRIRORA.TalbeVik {
	///<summary>Extension methods for linked lists of IPerformsInit objects.</summary>
	internal static class PerformsInitListExtensions {

		///<summary>Returns the first node whose value has the given name, or null if there is none.</summary>
		public static LinkedListNode<IPerformsInit> FindByName (this LinkedList<IPerformsInit> list, string name) {
			// The first match wins, so duplicate names leave later entries unreachable here; an
			// empty list returns null.
			for (LinkedListNode<IPerformsInit> node = list.First; node != null; node = node.Next) {
				// The comparison is ordinal and case-sensitive; a node whose Value is null throws
				// here.
				if (node.Value.Name == name) {
					return node;
				}
			}
			return null;
		}
	}
}
