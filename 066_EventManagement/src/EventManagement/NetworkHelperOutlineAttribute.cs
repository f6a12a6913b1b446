/*
 * Shared base for commands that print a table of event modules belonging to the event identified
 * by lockCache. Subclasses supply only ModulesCopy. ResolveOutline reads it once, prints an error
 * when it is null, and otherwise tabulates it, choosing the column set by whether the verbose
 * switch was given.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using System;
using System.Collections.Generic;

namespace EventManagement
{
	internal abstract class NetworkHelperOutlineAttribute<TModule, TType> : ToolboxListOutlineAttribute where TModule : EventModule<TType>
	{
		/// <summary>
		/// Null means the modules could not be retrieved; an empty list still prints a table.
		/// </summary>
		protected abstract List<TModule> ModulesCopy { get; }

		protected NetworkHelperOutlineAttribute(string cmdName, string cmdDescription, CmdLevel parentLevel, int index)
			: base(parentLevel, index, cmdName, cmdDescription, VerboseSwitch)
		{
		}

		/// <summary>
		/// Holds two column sets, idx and type or uid and rid; the verbose flag passed to Tabulate
		/// chooses between them.
		/// </summary>
		private static readonly Tabulator<TModule> ModuleTabulator = new Tabulator<TModule>
			( new[]
				{ new ColumnDefinition<TModule>("idx", module => module.UniqueId )
				, new ColumnDefinition<TModule>("type", module => module.Type )
				}
			, new[]
				{ new ColumnDefinition<TModule>("uid", module => module.UniqueId )
				, new ColumnDefinition<TModule>("rid", module => module.RoutingId )
				}
			);

		/// <summary>
		/// Declared after ModuleTabulator but used in the constructor's base call; static
		/// initializers run in textual order before any instance constructor, so it is set by then.
		/// </summary>
		private static readonly Argument VerboseSwitch = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");

		protected override void ResolveOutline(UserArgumentValues arguments)
		{
			// Read once so the null check and the tabulation see the same list.
			List<TModule> modules = ModulesCopy;
			if (modules == null)
			{
				Console.WriteLine("Error retrieving modules for UID {0}, try a refresh of the EventManager diagnostics", this.lockCache);
				return;
			}

			bool verbose = arguments.ArgumentIsPresent(VerboseSwitch.Name);
			Console.WriteLine(ModuleTabulator.Tabulate(modules, verbose));
		}
	}
}
