/*
 * Shares one QueryBlock query per configuration among any number of listeners. The first request
 * for a configuration starts a query, later requests join it, and each result update goes to every
 * registered callback. A console-config-in-progress control is assigned at construction, and when
 * a configuration change finishes, routes are refreshed on every query created so far.
 */
using System;
using System.Collections.Generic;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.Severity;
using PRIRORA.TabletBridge;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.LiveTabletBridge
{
    public class TabletQueryBlockManager : Singleton<TabletQueryBlockManager>
    {
        /// <summary>
        /// We need to monitor the assigner to see when it changes between configurations. Unfortunate sadness.
        /// </summary>
        private readonly ConsoleConfigInProgressAssignerControl m_configInProgressAssignerControl;

        /// <summary>
        /// Caches the latest result, so a callback added after results have arrived is brought up
        /// to date at once instead of waiting for the next update.
        /// </summary>
        private class QueryBlockSet
        {
            private readonly QueryBlock m_queryBlock;
            private readonly List<QueryBlock.OnQueryResultUpdate> m_callbacks = new List<QueryBlock.OnQueryResultUpdate>();
            QueryResult m_queryResult;
            readonly RegularAndRegularity m_configuration;

            public QueryBlockSet(RegularAndRegularity configuration)
            {
                m_queryBlock = new QueryBlock();
                m_configuration = configuration;
                // The query starts as soon as the set is built, before any callback is added; a
                // result delivered at that point is kept in m_queryResult and replayed by
                // AddNewCallback.
                m_queryBlock.Query(m_configuration, OnUpdateResult);
            }

            public void OnUpdateResult(QueryResult queryResultUpdate)
            {
                m_queryResult = queryResultUpdate;
                foreach (var callback in m_callbacks)
                {
                    callback(queryResultUpdate);
                }
            }

            public void AddNewCallback(QueryBlock.OnQueryResultUpdate newCallback)
            {
                // The cached result is replayed before the callback joins the list, so it gets
                // that result once. Registering the same delegate twice makes it run twice per
                // update.
                if (m_queryResult != null)
                {
                    newCallback(m_queryResult);
                }

                m_callbacks.Add(newCallback);
            }

            public void RefreshRoutes()
            {
                m_queryBlock.RefreshRoutes();
            }
        }

        private readonly Dictionary<RegularAndRegularity, QueryBlockSet> m_queryBlocks = new Dictionary<RegularAndRegularity, QueryBlockSet>();

        public TabletQueryBlockManager()
        {
             m_configInProgressAssignerControl = new ConsoleConfigInProgressAssignerControl("LiveTab_");
            m_configInProgressAssignerControl.ConsoleConfigStatusChanged += OnConsoleConfigStatusChanged;
            Assigner.TheAssigner.AssignByName(
                m_configInProgressAssignerControl,
                "Console Config In Progress",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerFunctionLocation.AudioServer);
        }

        private void OnConsoleConfigStatusChanged(object sender, ConsoleConfigInProgressAssignerControl.ConsoleConfigInProgressEventArgs consoleConfigInProgressEventArgs)
        {
            // Only the change out of the in-progress state matters; the start of a config change
            // is ignored.
            if (!consoleConfigInProgressEventArgs.InProgress)
            {
                // We aren't in progress, so we should be all set again. Go refresh our page
                foreach (var blockSet in m_queryBlocks)
                {
                    blockSet.Value.RefreshRoutes();
                }
            }
        }

        /// <summary>
        /// Entries are never removed, so a configuration's query and its callbacks live as long as
        /// this manager.
        /// </summary>
        public void RequestQueryBlockUpdates(RegularAndRegularity configuration, QueryBlock.OnQueryResultUpdate callback)
        {
            if (m_queryBlocks.ContainsKey(configuration))
            {
                m_queryBlocks[configuration].AddNewCallback(callback);
            }
            else
            {
                var newSet = new QueryBlockSet(configuration);
                newSet.AddNewCallback(callback);
                m_queryBlocks.Add(configuration, newSet);
            }
        }
    }
}
