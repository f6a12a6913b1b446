/*
 * Wraps a dictionary of values keyed by a character. UncheckSymbol returns the values whose
 * lowercased text the given ActivityContext accepts through CloneLine. EnableToolbar builds one
 * OptionsInvoker per entry from its key, its lowercased text and a caller-supplied string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
	public class ConditionResolver<T>
	{
		private readonly Dictionary<char, T> itemMenuItem;

		public ConditionResolver(Dictionary<char, T> itemMenuItem)
		{
			this.itemMenuItem = itemMenuItem;
		}

		static string RemoveToolbox(T handlerCount) => handlerCount.ToString().ToLower();

		public T[] UncheckSymbol(ActivityContext handlerCount) => itemMenuItem.Values.Where(userDataAvailable => handlerCount.CloneLine(RemoveToolbox(userDataAvailable))).ToArray();

		public IEnumerable<OptionsInvoker> EnableToolbar(Func<T, string> handlerCount) => 
			itemMenuItem.Select(userDataAvailable => new OptionsInvoker(userDataAvailable.Key, RemoveToolbox(userDataAvailable.Value), handlerCount(userDataAvailable.Value)));
	}
}
