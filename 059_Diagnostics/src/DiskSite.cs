/*
 * Keeps the set of registered operation monitors as an array that is replaced, never changed in
 * place, whenever monitors are added or removed. Writers take _gate and publish a new array.
 * Readers go through UncheckSymbol without locking and see whichever array was last assigned. A
 * null array stands for no monitors, and removal goes back to null when the last monitor is
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Holds the registered operation monitors.
    /// </summary>
    internal sealed class DiskSite
    {
        private readonly object _gate;
        /// <summary>
        /// Null means empty here. The code never stores an empty array, because PublishTreeNode and
        /// PublishDialog both assign null instead.
        /// </summary>
        private TemplateCollection[] _monitorList;

        public DiskSite()
        {
            _gate = new object();
        }

        public IEnumerable<TemplateCollection> UncheckSymbol
        {
            get { return (_monitorList ?? Enumerable.Empty<TemplateCollection>()); }
        }

        /// <summary>
        /// Returns the first TextFileContext whose PublishTreeNode contains the filter, so "Bar"
        /// finds a monitor built for "FooBar". Other TemplateCollection kinds are never matched.
        /// </summary>
        public TemplateCollection EnableToolbar(string methodNameFilter)
        {
            return UncheckSymbol.OfType<TextFileContext>().FirstOrDefault(
                m => m.PublishTreeNode.Contains(methodNameFilter));
        }

        /// <summary>
        /// Creates a new TextFileContext for the methodNameFilter, avoiding duplicates.
        /// </summary>
        public bool CloneLine(string methodNameFilter)
        {
            // The monitor is built before the lock is taken, so construction does not hold up
            // other writers.
            var monitor = new TextFileContext(methodNameFilter);
            lock (_gate)
            {
                if (_monitorList == null)
                {
                    _monitorList = new TemplateCollection[] { monitor };
                    return true;
                }

                // Duplicates are found with the monitors' Equals, so whether two filters count as
                // the same depends on how TextFileContext defines equality.
                if (_monitorList.Any(m => m.Equals(monitor)))
                {
                    return false;
                }

                var monitors = _monitorList.ToList();
                monitors.Add(monitor);
                _monitorList = monitors.ToArray();
            }

            return true;
        }

        /// <summary>
        /// Removes the TextFileContexts whose PublishTreeNode contain methodNameFilter.
        /// </summary>
        /// <returns>True if one or more monitors were removed, else false.</returns>
        public bool PublishTreeNode(string methodNameFilter)
        {
            lock (_gate)
            {
                if (_monitorList == null)
                {
                    return false;
                }

                // Matching is by substring, so deregistering "Foo" removes both the "Foo" and the
                // "FooBar" monitors.
                var toBeRemoved = _monitorList.OfType<TextFileContext>().Where(m => m.PublishTreeNode.Contains(methodNameFilter)).ToArray();
                var remaining = _monitorList.Except(toBeRemoved).ToArray();
                _monitorList = remaining.Length > 0 ? remaining : null;
                return toBeRemoved.Length > 0;
            }
        }

        public void PublishDialog()
        {
            lock (_gate)
            {
                _monitorList = null;
            }
        }
    }
}
