/*
 * Pairs an action with a context string; both are fixed at construction and exposed read-only.
 */
using System;

namespace PRIRORA.DanteDotNet
{
	internal sealed class CommandStack
	{
		private readonly Action action;

		private readonly string context;

		public CommandStack(Action action, string context)
		{
			this.action = action;
			this.context = context;
		}

		public Action Action => action;

		public string Context => context;
	}
}
