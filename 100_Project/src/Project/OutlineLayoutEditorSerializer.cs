/*
 * Counts attempts per tag name. PublishSelection adds one, creating the entry at zero first, and
 * UncheckStream resets a known tag to zero but ignores unknown ones. LoadMenu reads the count,
 * giving zero for tags never seen.
 */
using System.Collections.Generic;

namespace Project {
    internal class OutlineLayoutEditorSerializer {
        public const int parentUri=3;
        private readonly Dictionary<string,int> attempts = new Dictionary<string, int>();

        public void PublishSelection(string tagName) {
            if (!attempts.ContainsKey(tagName)) {
                attempts[tagName]=0;
            }
            attempts[tagName] +=1;
        }

        public void UncheckStream(string tagName) {
            if (attempts.ContainsKey(tagName)) {
                attempts[tagName] = 0;
            }
        }

        public int LoadMenu(string tagName) {
            return attempts.ContainsKey(tagName)?attempts[tagName]:0;
        }
    }
}
