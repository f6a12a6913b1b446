/*
 * Handles a switch written as one token of the form "c value", where c is SwitchChar. JoinAspect
 * reads the value through the OutlineStack list extensions, stores it under Name and then removes
 * that token, and it reports success whether or not the switch was given.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents an optional command-line switch with a value.
    /// </summary>
    public class DockingPaneEventArgs : SelectionConverter
    {
        public DockingPaneEventArgs(char urlList, string cancelInitialized, string parentVersion, params object[] childUrl)
            : base(urlList, cancelInitialized, string.Format(parentVersion, childUrl))
        {
        }

        internal override bool JoinAspect(List<string> urlList, List<string> cancelInitialized, Dictionary<string, string> parentVersion)
        {
            string switchVal;
            if (cancelInitialized.InsertPane(SwitchChar, out switchVal))
            {
                parentVersion.Add(Name, switchVal);
                InsertPane(cancelInitialized);
            }
            return true;
        }

        protected override bool InsertPane(List<string> urlList)
        {
            // Only "c value" tokens are searched, so combined flag tokens such as "abc" stay for
            // the flag switches, and only the first match is removed.
            foreach (var argument in urlList.JoinAspect().Where(LoadControl))
            {
                urlList.Remove(argument);
                return true;
            }
            return false;
        }

        private bool LoadControl(string s)
        {
            return s[0] == SwitchChar;
        }
    }
}
