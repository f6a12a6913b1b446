/*
 * Holds the shared set of invocation profilers that the operations tracker walks at each
 * dispatcher operation's start and end, and on reset. The array is copy-on-write: every change
 * builds a new array under syncRoot and swaps it in, while AttachConnection reads it without
 * locking. An enumeration already in progress therefore keeps seeing the array it started with. A
 * null array stands for an empty set.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    internal sealed class IconContextGroupAttribute
    {
        #region Fields
        private PathTokenGroupAttribute[] profilers;
        private readonly object syncRoot = new object();
        #endregion

        #region Properties
        public IEnumerable<PathTokenGroupAttribute> AttachConnection
        {
            get
            {
                // Null is mapped to an empty sequence so callers can enumerate without a null
                // check.
                return this.profilers ?? Enumerable.Empty<PathTokenGroupAttribute>();
            }
        }
        #endregion

        public PathTokenGroupAttribute DeployControl(string methodName)
        {
            // Only VectorContextGroupAttribute entries are searched; the first whose ShowTreeNode
            // contains the text is returned, otherwise null.
            return this.AttachConnection.OfType<VectorContextGroupAttribute>().FirstOrDefault(h => h.ShowTreeNode.Contains(methodName));
        }

        public bool PublishGroup(string methodName)
        {
            var profiler = new VectorContextGroupAttribute(methodName);
            lock (this.syncRoot)
            {
                if (this.profilers == null)
                {
                    this.profilers = new PathTokenGroupAttribute[] { profiler };
                    return true;
                }
                // If an entry equal to the new profiler already exists, nothing changes and false
                // is returned.
                if (this.profilers.Any(t => t.Equals(profiler)))
                {
                    return false;
                }
                var updatedProfilers = this.profilers.ToList();
                updatedProfilers.Add(profiler);
                this.profilers = updatedProfilers.ToArray();
            }
            return true;
        }

        public bool AddSelection(string methodName)
        {
            lock (this.syncRoot)
            {
                if (this.profilers == null)
                {
                    return false;
                }
                var matchingProfilers = this.profilers.OfType<VectorContextGroupAttribute>().Where(profiler => profiler.ShowTreeNode.Contains(methodName)).ToArray();
                var remainingProfilers = this.profilers.Except(matchingProfilers).ToArray();
                // Returns true whenever a set existed, even if nothing matched; a set emptied by
                // the removal goes back to null.
                this.profilers = remainingProfilers.Length > 0 ? remainingProfilers : null;
            }
            return true;
        }

        public void ShowTreeNode()
        {
            lock (this.syncRoot)
            {
                this.profilers = null;
            }
        }
    }
}
