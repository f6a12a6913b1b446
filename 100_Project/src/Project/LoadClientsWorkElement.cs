/*
 * Base for loading a set of proxy clients with project data that has already been read. The
 * constructor prepares a data-version pre-check for each client and a clear of all clients.
 * LoadClients gives DataLoadWork's output to the pre-checks and runs them, then clears the
 * clients. It then orders audio servers first and runs a LoadClientWorkElement for each client
 * with the same data. It ends by logging a load modification and marking every client as in sync.
 * DataLoadWork must be set, with its output ready, before LoadClients is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    abstract internal class LoadClientsWorkElement : WorkElement
    {
        protected static SeverityTraceSource LoadClientsWorkElementTrace =
            new SeverityTraceSource("LoadClientsWorkElement", SourceLevels.Error);

        private readonly WorkElement m_clearClients;
        private readonly ShowLoadOptions m_creationOptions;
        private readonly List<WorkElement> m_firstWorkElements = new List<WorkElement>();
        private readonly List<WorkElement> m_workElements = new List<WorkElement>();

        protected LoadClientsWorkElement(int indent, string topicName, List<ProxyClient> showClients, ShowLoadOptions selectedOptions)
            : base(indent, topicName)
        {
            ProxyClientsForLoad = showClients;
            m_creationOptions = selectedOptions;

            foreach (ProxyClient clientInfo in ProxyClientsForLoad)
                m_firstWorkElements.Add(new PreCheckClientWorkElement(this, "Check data version for " + clientInfo.Details.TagName, clientInfo, SelectedClientSettings(clientInfo)));
            m_clearClients = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", ProxyClientsForLoad,
                ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        private ClientSettingsWorkElement SelectedClientSettings(ProxyClient clientInfo)
        {
            // Audio-file loads use audio client settings; every other option falls through to the
            // video settings.
            if (m_creationOptions == ShowLoadOptions.AudioFiles)
            {
                return new AudioClientSettingsWorkElement(clientInfo.Details);
            }
            return new VideoClientSettingsWorkElement(clientInfo.Details);
        }

        protected WorkElement DataLoadWork { get; set; }

        protected List<ProxyClient> ProxyClientsForLoad { get; set; }

        protected void LoadClients()
        {
            // Every pre-check is given the loaded data before the first one runs, and all of them
            // run before any client is cleared.
            m_firstWorkElements.ForEach(AddDataLoadOutput);
            m_firstWorkElements.ForEach(em => em.Run());

            m_clearClients.Run();
            // The reordering replaces the list, so the load order, the logged tag names and the
            // in-sync flags below all follow the audio-first order.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();
            foreach (ProxyClient clientInfo in ProxyClientsForLoad)
            {
                var loadWorkElement = new LoadClientWorkElement(this, "Load proxy client " + clientInfo.Details,
                    clientInfo, SelectedClientSettings(clientInfo));
                loadWorkElement.InputData.AddRange(DataLoadWork.OutputData);
                m_workElements.Add(loadWorkElement);
            }
            m_workElements.ForEach(w => w.Run());
            var clientModification = new ClientModificationLogData
            {
                ModificationType = Modification.Load,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = ProxyClientsForLoad.Select(_ => _.Details.TagName).ToList()
            };
            FeedbackData.Add(clientModification);

            // This is reached only if every load element ran without throwing.
            ProxyClientsForLoad.ForEach(c => c.InSyncWithLoadedData = true);
        }

        private void AddDataLoadOutput(WorkElement workElement)
        {
            workElement.InputData.AddRange(DataLoadWork.OutputData);
        }
    }
}
