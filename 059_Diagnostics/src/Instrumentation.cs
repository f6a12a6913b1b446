/*
 * Registers profiling console commands and filters the items supplied by a pane token.
 * XmlFileEventArgs.RemoveImage builds a "PROFiling" toolbar scope with four command nodes and
 * hands it to the StoreProvider singleton's LoadToolbar. MenuItemInfo<T0> keeps a PaneToken
 * delegate and an ordered list of filter delegates. CloneOptions invokes the token either with
 * ApplyFilters, which folds the items through every filter in the order they were added, or with
 * null when no filter was added. Dispose clears the filters and drops the token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class XmlFileEventArgs
    {
        public static void RemoveImage()
        {
            // The chained UnregisterNode calls add all four nodes to the scope before LoadToolbar
            // receives it.
            PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.StoreProvider>.Instance.LoadToolbar(new PRIRORA.CmdInterp.ToolbarScope("PROFiling", "Profiling")
                .UnregisterNode(new XmlFileTree("ListSW", "List all registered profiling stopwatches.", Utils.FunctionSerializer.DetachContext))
                .UnregisterNode(new XmlFileTree("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", Diagnostics.XmlFileEventArgs.ShowStopwatch))
                .UnregisterNode(new XmlFileTree("ListC",  "List all registered profiling counters.", Utils.MenuStack.CopyComponent))
                .UnregisterNode(new XmlFileTree("ShowAllC", "Show all registered profiling counters.", Utils.MenuStack.SelectDomain))
                );
        }
        private static void ShowStopwatch()
        {
            // Passes whatever StoreProvider.Process() returns straight to
            // FunctionSerializer.InsertServer.
            Utils.FunctionSerializer.InsertServer(PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.StoreProvider>.Instance.Process());
        }
    }

    /// <summary>Applies a chain of filters to the items supplied by a pane token.</summary>
    public class MenuItemInfo<T0>:IDisposable
    {
        private PRIRORA.CmdInterp.ContextInfo.PaneToken<T0> source;
        public MenuItemInfo(PRIRORA.CmdInterp.ContextInfo.PaneToken<T0> paneToken)
        {
            this.source = paneToken;
        }

        /// <summary>The number of filters added.</summary>
        public uint CheckPartition { get { return (uint)filters.Count; } }

        public delegate IEnumerable<T0> DeploymentAttribute(IEnumerable<T0> input);

        /// <summary> Add a filter.
        /// Filters are applied in the order they were added.</summary>
        /// <param name="filter">The filter to apply to the items.</param>
        public void DeployAddin(DeploymentAttribute filter)
        {
            this.filters.Add(filter);
        }

        private readonly List<DeploymentAttribute> filters = new List<DeploymentAttribute>();

        /// <summary>
        /// With no filters, null is passed instead of ApplyFilters, so the token gets no filter to
        /// run; the array returned is whatever the token produces.
        /// </summary>
        public T0[] CloneOptions()
        {
            if (filters.Count > 0)
                return source(ApplyFilters);
            return source(null);
        }

        public void Dispose()
        {
            this.SelectPartition(true);
        }

        /// <summary>
        /// Only the disposing path does any work, because this class holds no unmanaged state, so a
        /// call with false changes nothing.
        /// </summary>
        protected virtual void SelectPartition(bool disposing)
        {
            if (disposing)
            {
                this.filters.Clear ();
                this.source = null;
            }
        }

        private IEnumerable<T0> ApplyFilters(IEnumerable<T0> items)
        {
            // Each filter receives the previous filter's output; for example, with filters [keep
            // positives, take 3] added in that order, the input {-1, 4, 5, 6, 7} yields {4, 5, 6}.
            return this.filters.Aggregate(items, (c, f) => f(c));
        }
    }
}
