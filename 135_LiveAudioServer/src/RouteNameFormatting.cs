/*
 * Shortens route point names by steps chosen with flags: dots become spaces, "(Compensated)"
 * becomes "(Comp)", and a trailing " M" is cut.
 */
using System;

namespace LiveAudioServer
{
    public static class RouteNameFormatting
    {
        /// <summary>
        /// The steps run in this order. With all three flags, "Stage.Box (Compensated) M" becomes
        /// "Stage Box (Compensated) M", then "Stage Box (Comp) M", then "Stage Box (Comp)".
        /// </summary>
        public static string Abbreviate(this string name, ContextLayoutMethodTree options)
        {
            if (options.HasFlags(ContextLayoutMethodTree.childWrapper))
            {
                name = name.Replace('.', ' ');
            }
            if (options.HasFlags(ContextLayoutMethodTree.previousLine))
            {
                name = name.Replace("(Compensated)", "(Comp)");
            }
            if (options.HasFlags(ContextLayoutMethodTree.logCollection) && name.EndsWith(" M"))
            {
                name = name.Remove(name.Length - 2, 2);
            }
            return name;
        }

        public static bool HasFlags(this ContextLayoutMethodTree options,
            ContextLayoutMethodTree flags)
        {
            // True only when every bit of flags is also set in options, so passing no flags always
            // gives true.
            return (options & flags) == flags;
        }
    }
}
