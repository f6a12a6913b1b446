using System;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.DirectData;
using ConnectivityDiscovery;
using ConnectivityDiscovery.NodeQueue;

namespace Project
{
    class ReferenceInfo
    {
        #region Private Fields

        bool mainPanelIsDefault;          // true if Main Panel is default client

        static readonly SeverityTraceSource trcSrc = new SeverityTraceSource("FrontPanelStatusHandler", SourceLevels.Warning, true, false);

        FileCollection connectivity;

        #endregion

        #region Constructors

        public ReferenceInfo()
        {
            Singleton<TreeNodeManager>.Instance.Server.SaveStub.session += OnProxyClientStateChanged;
            Singleton<TreeNodeManager>.Instance.Server.SaveStub.previousHandler += OnProxyClientAdded;
            Singleton<TreeNodeManager>.Instance.Server.SaveStub.activePropStore += OnProxyClientRemoved;
            Singleton<AssistantScope>.Instance.InsertForm(new PluginAttribute(OnConnectivityChanged));
        }
        #endregion

        #region Private Methods

        void OnConnectivityChanged(FileCollection newConnectivity)
        {
            connectivity = newConnectivity;
            CheckDefaultClient();
        }

        void CheckDefaultClient()
        {
            if (connectivity == FileCollection.IsPortable && ! mainPanelIsDefault)
            {
                Singleton<TreeNodeManager>.Instance.Server.QuoteStub();
            }
        }
 
        void OnProxyClientRemoved(Object sender, MenuSite clientArgs)
        {
            if (clientArgs.Details.TagName == "FrontPanel0") // TagName of Main Panel - proxy
            {
                // Main Panel is no longer the default client
                this.mainPanelIsDefault = false;
                CheckDefaultClient();
            }
        }

        void OnProxyClientAdded(Object sender, MenuSite clientArgs)
        {
            if (clientArgs.Details.TagName == "FrontPanel0") // TagName of Main Panel - proxy
            {
                // Main Panel is the new default client
                this.mainPanelIsDefault = true;
            }
        }

        // This method is called when any client state in NetworkProcessor changes
        void OnProxyClientStateChanged(Object sender, MenuSite clientArgs)
        {
            trcSrc.TraceEvent(TraceEventType.Information, 0, "OnProxyClientStateChanged: client details={0} ", clientArgs.Details);

            // Find Some Control in model with the same name as the renamed Proxy Client
            ControlManager difference = Singleton<TreeNodeManager>.Instance.Server.SaveStub.QuoteStub(clientArgs.Details.TagName);

            // If the Control exists and is offline
            // and has been saved on the switch (e.g. not new on the MPU3)
            // , restore it.
            if ((null != difference) && (difference.SaveStub == ClientState.Offline) && (difference.ShowDevice) && (!difference.InSyncWithLoadedData))
            {
                trcSrc.TraceEvent(TraceEventType.Information, 0, "OnProxyClientStateChanged: restoring client {0} ", difference);
                
                Singleton<TreeNodeManager>.Instance.Server.ShowDatabase(difference);
            }
        }
#endregion
    }
}
