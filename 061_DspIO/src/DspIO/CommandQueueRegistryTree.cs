/*
 * Tracks which DSP output feeds which DSP input and pushes those routes to the devices. Two maps
 * are kept in step: one from each input and slot to its single source output and leg, the other
 * from each output and leg to the set of inputs listening to it. RebuildImage and DisposeDirectory
 * patch or clear the device first and then update both maps inside a scope on
 * base.ProcessSolution. The base class attach and detach hooks prune the maps, and a slot-change
 * event on an attached output makes ExtractBuilder re-apply every route from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Result = PRIRORA.RoutingEngine.Result;

namespace DspIO
{
    /// <summary>
    /// Дерево маршрутов для подключения DSP-выходов к DSP-входам.
    /// "Регистратор" подключений, слушающий каналы входов и обрабатывающий запросы на маршрутизацию.
    /// Контролирует подключения и доступ к каналам выходов, которые могут быть только отдельными источниками. Несколько входов могут получать от одного и того же выхода.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class CommandQueueRegistryTree : TemplateHelperRegistryTree<MenuSerializerRegistryTree, OutlineFactoryRegistryTree>
    {
        /// <summary>
        /// Все известные входы и их источники
        /// </summary>
        private readonly PluginFactoryRegistryTree<OutlineFactoryRegistryTree, NetworkInvokerRegistryTree<MenuSerializerRegistryTree>> urlList =
            new PluginFactoryRegistryTree<OutlineFactoryRegistryTree, NetworkInvokerRegistryTree<MenuSerializerRegistryTree>>();

        /// <summary>
        /// Все выходы маршрутизированного устройства: ключ+слот
        /// </summary>
        private readonly PluginFactoryRegistryTree<MenuSerializerRegistryTree, StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>>> cancelInitialized =
            new PluginFactoryRegistryTree<MenuSerializerRegistryTree, StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>>>();

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="urlList">Адаптер промежуточных выходов в выходы маршрутизированного устройства</param>
        /// <param name="cancelInitialized">Адаптер промежуточных входов устройства</param>
        /// <param name="parentVersion">Адаптер исходных входов по родительскому интерфейсу  - контроллеру устройства выполняющего роль маршрутизаторов</param>
        [ImportingConstructor]
        public CommandQueueRegistryTree(
            NetworkConverterRegistryTree urlList,
            TeltanexFactoryRegistryTree cancelInitialized,
            WindowTreeRegistryTree parentVersion)
            : base(urlList, cancelInitialized)
        {
        }

        /// <summary>
        /// Trace source for the base class, the same shared one used for every trace in this class.
        /// </summary>
        protected override SeverityTraceSource SplitStore
        {
            get { return WindowInvokerRegistryTree.urlList; }
        }

        /// <summary>
        /// Промежуточный выход был присоединен.
        /// </summary>
        /// <param name="urlList">Промежуточный выход.</param>
        protected override void DisconnectDialog(MenuSerializerRegistryTree urlList)
        {
            // The base handler runs first, and the subscription that follows means slot changes of
            // this output are replayed onto its listening inputs by ExtractBuilder.
            base.DisconnectDialog(urlList);
            urlList.variableHandle += ExtractBuilder;
        }

        /// <summary>
        /// Виртуальный выход был отсоединен.
        /// </summary>
        /// <param name="urlList">Виртуальный выход.</param>
        protected override void SortForm(MenuSerializerRegistryTree urlList)
        {
            base.SortForm(urlList);
            // Unsubscribing stops ExtractBuilder from patching inputs of an output that is gone.
            urlList.variableHandle -= ExtractBuilder;
            // Per-leg map of this output, which is null when nothing was ever routed from it.
            var dicCurrent = cancelInitialized.DetachBookmark(urlList);
            if (dicCurrent != null)
            {
                var dicCurr = dicCurrent;
                // Every input and slot listed under any leg of this output loses its source entry,
                // so no input still names the detached output; only the maps change, and no device
                // route is cleared here.
                foreach (var invoker in ProcessEventArgsStubLoader.TestStream(dicCurr.SelectMany(SelectMenu)))
                {
                    this.urlList.UnregisterEditor(invoker.SortPathAndTestStream, invoker.CheckConditionAndTestStream);
                }
            }

            // Finally the whole entry of the output is dropped.
            cancelInitialized.UnregisterEditor(urlList);
        }

        /// <summary>
        /// Virtual input has become unbound.
        /// </summary>
        /// <param name="urlList">Virtual input</param>
        protected override void LoadWindow(OutlineFactoryRegistryTree urlList)
        {
            base.LoadWindow(urlList);
            // Map from each slot of this input to the output and leg feeding it, which is null
            // when the input was never routed.
            var dicConns = this.urlList.DetachBookmark(urlList);
            if (dicConns != null)
            {
                int slot;
                NetworkInvokerRegistryTree<MenuSerializerRegistryTree> val;
                StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>> set;
                foreach (var x in dicConns)
                {
                    slot = x.Key;
                    val = x.Value;
                    // The input and slot are taken out of the listener set of their source, and
                    // the set is stored back; the removal finds the entry only through equality of
                    // a freshly built input-and-slot pair.
                    set = cancelInitialized.DetachBookmark(val.SortPathAndTestStream, val.CheckConditionAndTestStream);
                    set.Remove(new NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>(urlList, slot));
                    cancelInitialized.JoinAspect(val.SortPathAndTestStream, val.CheckConditionAndTestStream, set);
                }
            }

            // After every source set is pruned, the input's own entry is removed.
            this.urlList.UnregisterEditor(urlList);
        }

        /// <summary>
        /// DSP outputs/slot bitmasks got changed (DSP route), so the connections are to be remade.
        /// </summary>
        /// <param name="urlList">Output that has changed.</param>
        /// <param name="cancelInitialized">EventArgs.</param>
        private void ExtractBuilder(object urlList, OptionsDesignerRegistryTree cancelInitialized)
        {
            // The sender is taken as the output whose slot changed; the event args carry its leg
            // and the new DSP slot.
            var output = urlList as MenuSerializerRegistryTree;
            WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Verbose, 0,
                "Advised that DSP source {0} [leg {1}] output slot is now {2}", output, cancelInitialized.DetachBookmark,
                cancelInitialized.JoinAspect);

            using (RegistryTableStubLoader.ConnectWindow(base.ProcessSolution))
            {
                // Inputs registered on that output and leg are re-patched to the new slot, keeping
                // their own slot. For example, leg 0 moving to slot 5 with listeners (A, 1) and
                // (B, 0) calls A.ReduceView(5, 1) and B.ReduceView(5, 0). The maps are left as
                // they are, since the routes themselves do not change.
                var inputs = this.cancelInitialized.DetachBookmark(output, cancelInitialized.DetachBookmark);
                if (inputs != null)
                {
                    foreach (var inv in inputs)
                    {
                        var input = inv.SortPathAndTestStream;
                        WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Verbose, 0,
                            "Remaking route from slot {0} into {1}", cancelInitialized.JoinAspect, inv);
                        input.ReduceView(cancelInitialized.JoinAspect, inv.CheckConditionAndTestStream);
                    }
                }
            }
        }

        #region Routing
        /// <summary>
        /// Maps the relevant DSP slots, so the DSP input 'target' is patched to listen upon the DSP output 'source'.
        /// </summary>
        /// <param name="urlList">DSP input.</param>
        /// <param name="cancelInitialized">DSP output.</param>
        /// <returns></returns>
        internal Result RebuildImage(NetworkInvokerRegistryTree<MenuSerializerRegistryTree> urlList, NetworkInvokerRegistryTree<OutlineFactoryRegistryTree> cancelInitialized)
        {
            int srcSlot;
            StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>> dest, dests;
            NetworkInvokerRegistryTree<MenuSerializerRegistryTree> srcConn;
            // The source reports the DSP slot behind its leg; with LineSerializerRegistryTree this
            // succeeds only for leg 0, so any other leg returns ConnectionNotExist before anything
            // is touched.
            if (!urlList.SortPathAndTestStream.ExitServer(out srcSlot, urlList.CheckConditionAndTestStream))
            {
                WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0, "Failed to recover DSP output slot of {0}.", urlList);
                return Result.ConnectionNotExist;
            }

            using (RegistryTableStubLoader.TestStream(base.ProcessSolution))
            {
                // The device is patched before any map changes, so on failure the maps still
                // describe the previous routing.
                if (!cancelInitialized.SortPathAndTestStream.ReduceView(srcSlot, cancelInitialized.CheckConditionAndTestStream))
                {
                    WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0, "Failed to route DSP slot {0} into '{1}'.", srcSlot, cancelInitialized);
                    return Result.Fail;
                }

                WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Information, 0, "Made DSP route from '{0}' to '{1}'.", urlList, cancelInitialized);
                // The input is added to the source's listener set, which is created on first use
                // and skips duplicates, so repeating the same route leaves one entry.
                dest = this.cancelInitialized.DetachBookmark(urlList.SortPathAndTestStream, urlList.CheckConditionAndTestStream);
                if (dest == null)
                {
                    dest = new StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>> { cancelInitialized };
                }
                else if (!dest.Contains(cancelInitialized))
                {
                    dest.Add(cancelInitialized);
                }

                this.cancelInitialized.JoinAspect(urlList.SortPathAndTestStream, urlList.CheckConditionAndTestStream, dest);
                srcConn = this.urlList.DetachBookmark(cancelInitialized.SortPathAndTestStream, cancelInitialized.CheckConditionAndTestStream);
                // An input has only one source: when it was fed by another output or leg, it is
                // removed from that old listener set. For example, input (I, 0) fed from (O1, 0)
                // and then routed to (O2, 0) ends up only in O2's set. When the old source equals
                // the new one, this step is skipped.
                if (srcConn != null && srcConn.SortPathAndTestStream != null
                    && (srcConn.SortPathAndTestStream != urlList.SortPathAndTestStream || srcConn.CheckConditionAndTestStream != urlList.CheckConditionAndTestStream))
                {
                    dests = this.cancelInitialized.DetachBookmark(srcConn.SortPathAndTestStream, srcConn.CheckConditionAndTestStream);
                    dests.Remove(cancelInitialized);
                    this.cancelInitialized.JoinAspect(srcConn.SortPathAndTestStream, srcConn.CheckConditionAndTestStream, dests);
                }
                // The input's source entry is overwritten with the new source.
                this.urlList.JoinAspect(cancelInitialized.SortPathAndTestStream, cancelInitialized.CheckConditionAndTestStream, urlList);
            }

            return Result.ConnectionsMade;
        }

        /// <summary>
        /// Unroutes a DSP input by the input 'target', disconnecting it from the source output.
        /// Any other inputs listening upon that DSP output are not disconnected, and may be performing just fine - the output has not been unbound.
        /// </summary>
        /// <param name="urlList">DSP input.</param>
        /// <returns></returns>
        internal Result DisposeDirectory(NetworkInvokerRegistryTree<OutlineFactoryRegistryTree> urlList)
        {
            OutlineFactoryRegistryTree dest = urlList.SortPathAndTestStream;
            using (RegistryTableStubLoader.TestStream(base.ProcessSolution))
            {
                // The device route is cleared only when the slot is below the input's slot count,
                // and the cast requires the input to implement TemplateTokenRegistryTree. A failed
                // clear is only traced, and the maps below are cleared anyway.
                if (urlList.CheckConditionAndTestStream < ((TemplateTokenRegistryTree)dest).AddTreeNode() && !dest.CopyControl(urlList.CheckConditionAndTestStream))
                    WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0, "Failed to clear route into '{0}'.", urlList);

                // The former source is read before the entry is removed, so the input can then be
                // taken out of that source's listener set.
                var srcCopy = this.urlList.DetachBookmark(dest, urlList.CheckConditionAndTestStream);
                this.urlList.UnregisterEditor(dest, urlList.CheckConditionAndTestStream);
                if (srcCopy != null)
                {
                    var dicDests = cancelInitialized.DetachBookmark(srcCopy.SortPathAndTestStream, srcCopy.CheckConditionAndTestStream);
                    if (dicDests != null)
                    {
                        dicDests.Remove(urlList);
                        cancelInitialized.JoinAspect(srcCopy.SortPathAndTestStream, srcCopy.CheckConditionAndTestStream, dicDests);
                    }
                }

                WindowInvokerRegistryTree.urlList.TraceEvent(TraceEventType.Verbose, 0, "Unmade DSP route from '{0}' to '{1}' .", srcCopy, urlList);
            }

            // The result is ConnectionsCleared even when the device clear failed or no route
            // existed.
            return Result.ConnectionsCleared;
        }

        /// <summary>
        /// Output's route dictionary.
        /// </summary>
        /// <param name="urlList">Output.</param>
        /// <returns></returns>
        internal Dictionary<int, StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>>> ProcessNetwork(MenuSerializerRegistryTree urlList)
        {
            // Null means the output is not accepted by the Sources check; an output that is
            // accepted but unrouted gets a new empty dictionary instead.
            using (RegistryTableStubLoader.ConnectWindow(base.ProcessSolution))
            {
                if (!base.DisposeTemplate.Sources.NavigateSolution(urlList))
                    return null;
                return cancelInitialized.TestStream(urlList) ? cancelInitialized.DetachBookmark(urlList) : new Dictionary<int, StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>>>();
            }
        }

        /// <summary>
        /// Inputs's linked sources dictionary.
        /// </summary>
        /// <param name="urlList">Input.</param>
        /// <returns></returns>
        internal Dictionary<int, NetworkInvokerRegistryTree<MenuSerializerRegistryTree>> QuoteDisk(OutlineFactoryRegistryTree urlList)
        {
            using (RegistryTableStubLoader.ConnectWindow(base.ProcessSolution))
            {
                // The same pattern applies to an input: null when the Dests check rejects it, and
                // an empty dictionary when it has no source yet.
                if (!base.DisposeTemplate.Dests.NavigateSolution(urlList))
                    return null;
                return this.urlList.TestStream(urlList) ? this.urlList.DetachBookmark(urlList) : new Dictionary<int, NetworkInvokerRegistryTree<MenuSerializerRegistryTree>>();
            }
        }

        /// <summary>
        /// Flattens one leg's listener set so that SelectMany in SortForm yields every input and
        /// slot of an output.
        /// </summary>
        private static IEnumerable<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>> SelectMenu(KeyValuePair<int, StreamInvokerRegistryTree<NetworkInvokerRegistryTree<OutlineFactoryRegistryTree>>> urlList)
        {
            return urlList.Value;
        }
        #endregion
    }
}
