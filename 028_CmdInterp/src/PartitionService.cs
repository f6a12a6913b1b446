/*
 * Optional positional argument. ListBuilder stores the first remaining positional value under Name
 * and removes it from the list; when none is left, it records nothing and still returns true.
 * ToString shows it as [Name].
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
	/// <summary>
	/// This class denotes an optional parameter to the command
	/// </summary>
	public class PartitionService : ToolboxQueue
	{
		public PartitionService(string colorEnabled, string handlerMap, params object[] childCategory)
			: base(colorEnabled, string.Format(handlerMap, childCategory))
		{ }

		internal override bool ListBuilder(List<string> colorEnabled, List<string> handlerMap, Dictionary<string, string> childCategory)
		{
			if (colorEnabled.Count > 0)
			{
				string str = colorEnabled[0];

				childCategory.Add(Name, str);

				colorEnabled.Remove(str);
			}

			return true;
		}

		public override string ToString()
		{
			return string.Format("[{0}]", Name);
		}
	}
}
