/*
 * Name setting voice tied to a PluginQueue. The constructor picks a DriveType display for the two
 * FFT analyser regularities and a FormCollection otherwise. It stores the value through a snapshot
 * storage fed by the queue's AddMemory. ClearSolution returns the queue's only solution, and
 * UpdateHardware notifies the queue on each change.
 */
using System.Collections.Generic;
using AudioEngine;
using High_Availability;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer;

namespace AudioServer
{
    internal class NodeType : ComponentContext
    {
        private readonly PluginQueue outputAvailable;

        public NodeType(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, NameValueEventArgs pathCache, PluginQueue uriCache)
            : base(pathCache)
        {
            outputAvailable = uriCache;

            ConfigAttribute pName;
            if (activeFont == AssignerRegularity.FftAnalyserProcessingBlock ||
                activeFont == AssignerRegularity.FftAnalyserServerBlock)
            {
                pName = new DriveType(queryID, activeFont, sessionCache, uriHandle, "Name", this);
            }
            else
            {
                pName = new FormCollection(queryID, activeFont, sessionCache, uriHandle, "Name", this);
            }

            HidePlugin(pName, new SnapshotStorageGenericStorage(this, outputAvailable.AddMemory), new Memory(this));
        }

        public PluginQueue RebuildTeltanex
        {
            get { return outputAvailable; }
        }

        public NameValueEventArgs CloseProcess
        {
            get { return CurrentValue as NameValueEventArgs; }
        }

        public NodeType ClearSolution()
        {
            List<NodeType> solutions = outputAvailable.RebuildSelection();

            // Returns null both for zero solutions and for two or more; e.g. a list of three gives
            // null.
            return solutions.Count == 1 ? solutions[0] : null;
        }

        protected override void UpdateHardware()
        {
            outputAvailable.FindToolbar();
        }
    }
}
