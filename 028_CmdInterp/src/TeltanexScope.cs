/*
 * Defines a leaf command that runs either a parameterless action or an action taking parsed
 * arguments. QuoteSymbol parses the arguments with IconDesigner and calls the action only when
 * parsing is valid, then prints a blank line. ToString builds help text with one aligned line per
 * argument.
 */
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
	public class TeltanexScope : ToolbarStream
	{
		readonly PartitionInfo action;
		readonly StoreSet argumentAction;
		readonly SolutionLoader[] arguments;

		public TeltanexScope(string name, string help, PartitionInfo action) : base(name, help)
		{
			this.action = action;
			argumentAction = null;
			arguments = null;
		}

		public TeltanexScope(string name, string help, StoreSet action, params SolutionLoader[] arguments) : base(name, help)
		{
			this.action = null;
			argumentAction = action;
			this.arguments = arguments;
		}

		public void QuoteSymbol()
		{
			// Only the parameterless constructor leaves arguments null; an empty params array
			// still takes the parsing path.
			if (arguments == null)
			{
				action();
			}
			else
			{
				IconDesigner parsed = new IconDesigner(arguments);
				if (parsed.Valid)
				{
					argumentAction(parsed);
				}
			}

			System.Console.WriteLine();
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(" " + Help);
			builder.AppendLine();

			//how logn is the longest command?
			if ((arguments != null) && (arguments.Length > 0))
			{
				// The longest argument name is passed as width so that each UnregisterEditor line
				// gets non-negative padding.
				int width = arguments.OrderBy(loader => loader.ToString().Length).Last().ToString().Length;

				foreach (SolutionLoader argument in arguments)
				{
					builder.AppendLine(argument.UnregisterEditor(width));
				}
			}

			return builder.ToString();
		}
	}
}
