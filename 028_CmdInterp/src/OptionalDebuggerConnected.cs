/*
 * Parses single-letter switches from a list of switch tokens whose first character is the letter.
 * A token longer than two characters whose second character is a space, such as "w 15", is a
 * switch with a value; any other token, such as "vq", is a group of flag letters. NetworkType's
 * extensions split the list into these two kinds and test for or extract a letter. BuilderTree
 * records a flag when its letter is present and then removes that letter from its group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
	internal static class NetworkType
	{
		internal static IEnumerable<string> UncheckSolution(this IEnumerable<string> colorEnabled)
		{
			return colorEnabled.Where(OrderPackage);
		}
		internal static IEnumerable<string> ListBuilder(this IEnumerable<string> colorEnabled)
		{
			return colorEnabled.Where(ResolveActivator);
		}
		internal static bool ChangeMemory(this IEnumerable<string> colorEnabled, char handlerMap)
		{
			string[] enumerable = colorEnabled.ToArray();

			// True if any flag group contains the letter anywhere, or any valued token starts with
			// it; ["vq", "w 15"] gives true for 'v', 'q' and 'w'.
			return UncheckSolution(enumerable).Any(c => c.Any(d => d == handlerMap))
				|| ListBuilder(enumerable).Any(e => e[0] == handlerMap);
		}
		internal static bool AttachNetwork(this IEnumerable<string> colorEnabled, char handlerMap, out string childCategory)
		{
			string[] enumerable = colorEnabled.ListBuilder().Where(c => c[0] == handlerMap).ToArray();

			if (enumerable.Length == 0)
			{
				childCategory = null;

				return false;
			}

			// Skips the letter and the space and then trims, so "w 15" gives "15"; only the first
			// matching token is used.
			childCategory = enumerable[0].Substring(2).Trim();

			return true;
		}
		private static bool OrderPackage(string colorEnabled)
		{
			return colorEnabled.Length < 2 || colorEnabled[1] != ' ';
		}
		private static bool ResolveActivator(string colorEnabled)
		{
			return colorEnabled.Length > 2 && colorEnabled[1] == ' ';
		}
	}

	// BuilderTree is used for flag switches, which can be combined as single-character option letters.
	public class BuilderTree : ToolboxQueue
	{
		public BuilderTree(char colorEnabled, string handlerMap, string childCategory, params object[] filterMap)
			: base(handlerMap, string.Format(childCategory, filterMap))
		{
			SwitchChar = colorEnabled;
		}
		public char SwitchChar { get; private set; }

		internal override bool ListBuilder(List<string> colorEnabled, List<string> handlerMap, Dictionary<string, string> childCategory)
		{
			// ChangeMemory also matches a valued token that starts with SwitchChar. AttachNetwork
			// below edits only flag groups, so such a token is left in place.
			if (handlerMap.ChangeMemory(SwitchChar))
			{
				childCategory.Add(Name, "");

				AttachNetwork(handlerMap);
			}

			return true;
		}

		protected virtual bool AttachNetwork(List<string> colorEnabled)
		{
			foreach (string str in colorEnabled.UncheckSolution())
			{
				if (str.Any(OrderPackage))
				{
					// Removes the first occurrence of the letter from the first group that holds
					// it, so "vq" becomes "q", and drops a group that becomes empty. It returns
					// right after changing the list, so the enumeration of that list does not
					// continue past the change.
					int n = colorEnabled.IndexOf(str);
					string tmp = str.Remove(str.IndexOf(SwitchChar), 1);

					if (tmp.Length > 0)
					{
						colorEnabled[n] = tmp;
					}
					else
					{
						colorEnabled.Remove(str);
					}

					return true;
				}
			}

			return false;
		}

		public override string ToString()
		{
			return $"[-{SwitchChar} {Name}]";
		}

		private bool OrderPackage(char colorEnabled)
		{
			return colorEnabled == SwitchChar;
		}
	}
}
