/*
 * Adds a linear name lookup over a linked list of IPerformsInit items, and declares IValueHolder,
 * which ValueHolder<T> implements.
 */
using System;
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace RalneRen.AppInit
{

	internal static class PerformsInitListExtensions
	{
		public static LinkedListNode<IPerformsInit> FindByName(this LinkedList<IPerformsInit> list, string name)
		{
			for (var node = list.First; node != null; node = node.Next)
			{
				// The first match from the head wins; an empty list or no match returns null.
				if (node.Value.Name == name)
				{
					return node;
				}
			}
			return null;
		}

	}

	internal interface IValueHolder
	{
		TValue GetValue<TValue>();
		Type GetValueType();
		string GetValueString();
	}
}
