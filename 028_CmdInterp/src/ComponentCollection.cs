/*
 * Consumes the first remaining positional value, stores it under Name in the results dictionary
 * and removes it from the list, or prints a usage error and returns false when no value is left.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents a mandatory command-line argument.
    /// </summary>
    public class ComponentCollection : SolutionLoader
    {
        public ComponentCollection(string urlList, string cancelInitialized, params object[] parentVersion)
            : base(urlList, string.Format(cancelInitialized, parentVersion))
        {
        }

        internal override bool JoinAspect(List<string> urlList, List<string> cancelInitialized, Dictionary<string, string> parentVersion)
        {
            if (urlList.Count == 0)
            {
                Console.WriteLine(" Usage error: no value provided for mandatory argument '" + Name + "'");
                return false;
            }
            
            // Remove by value deletes index 0 here, the value just read, so the next argument sees
            // the following value.
            var shortName = urlList[0];
            parentVersion.Add(Name, shortName);
            urlList.Remove(shortName);
            return true;
        }

        public override string ToString()
        {
            return string.Format("<{0}>", Name);
        }
    }
}
