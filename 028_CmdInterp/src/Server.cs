/*
 * Switch with a value, such as "w 15". ListBuilder stores the value of the first valued token
 * starting with SwitchChar under Name and then removes that token. A missing switch leaves the
 * results untouched and still succeeds.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
	/// <summary>
	/// An "optional" with a value, such as "-workers 15".
	/// </summary>
	public class Server : BuilderTree
	{
		public Server(char colorEnabled, string handlerMap, string childCategory, params object[] filterMap)
			: base(colorEnabled, handlerMap, string.Format(childCategory, filterMap))
		{ }

		internal override bool ListBuilder(List<string> colorEnabled, List<string> handlerMap, Dictionary<string, string> childCategory)
		{
			if (handlerMap.AttachNetwork(SwitchChar, out string str))
			{
				childCategory.Add(Name, str);

				AttachNetwork(handlerMap);
			}

			return true;
		}

		protected override bool AttachNetwork(List<string> colorEnabled)
		{
			foreach (string str in colorEnabled.ListBuilder().Where(OrderPackage))
			{
				// Returning right after the removal means the enumeration over the list is not
				// resumed after it changes.
				colorEnabled.Remove(str);

				return true;
			}

			return false;
		}

		private bool OrderPackage(string colorEnabled)
		{
			return colorEnabled[0] == SwitchChar;
		}
	}
}
