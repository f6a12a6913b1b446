/*
 * Mandatory positional argument. ListBuilder takes the first remaining positional value and stores
 * it under Name, or prints a usage error and returns false when none is left. ToString shows it as
 * <Name> in usage text.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
	public class LineService : ToolboxQueue
	{
		public LineService(string colorEnabled, string handlerMap, params object[] childCategory)
			: base(colorEnabled, string.Format(handlerMap, childCategory))
		{ }

		internal override bool ListBuilder(List<string> colorEnabled, List<string> handlerMap, Dictionary<string, string> childCategory)
		{
			if (colorEnabled.Count == 0)
			{
				System.Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");

				return false;
			}

			string str = colorEnabled[0];

			// Dictionary.Add throws ArgumentException if Name is already present.
			childCategory.Add(Name, str);

			colorEnabled.Remove(str);

			return true;
		}

		public override string ToString()
		{
			return string.Format("<{0}>", Name);
		}
	}
}
