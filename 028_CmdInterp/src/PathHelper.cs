/*
 * Takes the first remaining positional value, if any, stores it under Name and removes it from the
 * list. With no value nothing is stored and success is still reported; ToString renders the name
 * in square brackets.
 */
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents an optional command-line argument.
    /// </summary>
    public class PathHelper : SolutionLoader
    {
        public PathHelper(string urlList, string cancelInitialized, params object[] parentVersion)
            : base(urlList, string.Format(cancelInitialized, parentVersion))
        {
        }

        internal override bool JoinAspect(List<string> urlList, List<string> cancelInitialized, Dictionary<string, string> parentVersion)
        {
            if (urlList.Count > 0)
            {
                var edmxFileName = urlList[0];
                parentVersion.Add(Name, edmxFileName);
                urlList.Remove(edmxFileName);
            }
            
            return true;
        }

        public override string ToString()
        {
            return string.Format("[{0}]", Name);
        }
    }
}
