using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents a set of values keyed by a character, with a few methods of convenience.
    /// </summary>
    public class TextFileQueue<previousMessage>
    {
        private readonly Dictionary<char, previousMessage> foundName;

        static TextFileQueue() { }

        public TextFileQueue(Dictionary<char, previousMessage> currentFilter)
        {
            foundName = currentFilter;
        }

        /// <summary>
        /// Values are matched and shown by their lower-cased ToString, which must not return null.
        /// </summary>
        private static string CloneDevice(previousMessage currentFilter)
        {
            return currentFilter.ToString().ToLower();
        }

        /// <summary>
        /// Keeps the values whose lower-cased name the argument set accepts through DeployAddin, in
        /// dictionary order.
        /// </summary>
        public previousMessage[] SelectPartition(EmulatorList currentFilter)
        {
            return foundName.Values
               .Where(wrapperList => currentFilter.DeployAddin(CloneDevice(wrapperList))).ToArray();
        }

        /// <summary>
        /// Get the key, the lower-case name and the associated text of each value in this dictionary.
        /// </summary>
        /// <param name="currentFilter">Delegate to get the associated text</param>
        public IEnumerable<IconDictionary> CheckPartition(System.Func<previousMessage, string> currentFilter)
        {
            // Lazy: currentFilter runs for each entry only when the result is enumerated.
            return this.foundName.Select(wrapperList => new IconDictionary(wrapperList.Key, CloneDevice(wrapperList.Value), currentFilter(wrapperList.Value)));
        }
    }
}
