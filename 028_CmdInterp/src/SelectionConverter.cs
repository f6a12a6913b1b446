/*
 * Detects a switch that takes no value. JoinAspect stores an empty string under Name when
 * SwitchChar appears in any flag token or starts a "c value" token, then strips the switch from
 * the flag tokens so it is not read twice. InsertPane is virtual so the valued-switch subclass can
 * remove its own token form instead, and ToString renders usage text such as [-v Name].
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents an optional command-line switch with no value.
    /// </summary>
    public class SelectionConverter : SolutionLoader
    {
        public char SwitchChar { get; private set; }

        public SelectionConverter(char urlList, string cancelInitialized, string parentVersion, params object[] childUrl)
            : base(cancelInitialized, string.Format(parentVersion, childUrl))
        {
            SwitchChar = urlList;
        }


        internal override bool JoinAspect(List<string> urlList, List<string> cancelInitialized, Dictionary<string, string> parentVersion)
        {
            if (cancelInitialized.UnregisterEditor(SwitchChar))
            {
                parentVersion.Add(Name, "");
                InsertPane(cancelInitialized);
            }
            return true;
        }

        protected virtual bool InsertPane(List<string> urlList)
        {
            foreach (var argument in urlList.DetachBookmark())
            {
                if (argument.Any(LoadControl))
                {
                    var index = urlList.IndexOf(argument);
                    // Only the first occurrence is removed: with switch v, "xvy" becomes "xy" and
                    // a lone "v" token is deleted, while a switch found only as "v value" leaves
                    // the list unchanged here.
                    var option = argument.Remove(argument.IndexOf(SwitchChar), 1);
                    if (option.Length > 0)
                    {
                        urlList[index] = option;
                    }
                    else
                    {
                        urlList.Remove(argument);
                    }
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return string.Format("[-{0} {1}]", SwitchChar, Name);
        }

        private bool LoadControl(char c)
        {
            return c == SwitchChar;
        }
    }
}
