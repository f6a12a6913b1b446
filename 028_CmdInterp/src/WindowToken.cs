/*
 * Splits text lines into two groups by whether the second character is a space, then looks a
 * character up in them. Control lines such as "o out.txt" have their first character as a key and
 * the rest as a value, and every other line counts as a run of keys.
 */
using System.Collections.Generic;
using System.Linq;


namespace PRIRORA.CmdInterp
{
    internal static class WindowToken
    {
        /// <summary>
        /// A line of length 2 ending in a space lands in neither this group nor the control group.
        /// </summary>
        internal static IEnumerable<string> RegisterTreeNode(this IEnumerable<string> lines)
        {
            return
                from line in lines
                where line.Length < 2||line[1] != ' '
                select line;
        }


        /// <summary>
        /// Needs more than two characters, so a control line always has something after the space.
        /// </summary>
        internal static IEnumerable<string> ExtractControl(this IEnumerable<string> lines)
        {
            return
                from line in lines
                where line.Length > 2&&line[1] == ' '
                select line;
        }


        /// <summary>
        /// True if the character appears anywhere in a non-control line, or as the first character
        /// of a control line.
        /// </summary>
        internal static bool EnableQueue(this IEnumerable<string> lines,char firstLog)
        {
            var extractor=new
            {
                firstLog=firstLog
            };
            // Buffering once lets both queries below scan the same lines even if the source can be
            // read only once.
            var lineArray=lines.ToArray();
            return
                (from line in lineArray.RegisterTreeNode()
                where line.Any(ch => ch == extractor.firstLog)
                select line).Any()||
                (from line in lineArray.ExtractControl()
                where line[0] == extractor.firstLog
                select line).Any();
        }


        /// <summary>
        /// Returns false with a null value when no control line starts with the character;
        /// otherwise the first match wins, e.g. "o  out.txt " with 'o' yields "out.txt".
        /// </summary>
        internal static bool InsertXmlFile(this IEnumerable<string> nodes,char firstLog,out string timerHandle)
        {
            var extractor=new
            {
                firstLog=firstLog
            };
            var files=(from controlNode in nodes.ExtractControl()
            where controlNode[0] == extractor.firstLog
            select controlNode).ToArray();
            if(files.Length == 0)
            {
                timerHandle=null;
                return
                    false;
            }
            timerHandle=files[0].Substring(2).Trim();
            return
                true;
        }
    }
}
