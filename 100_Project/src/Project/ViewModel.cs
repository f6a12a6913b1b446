/*
 * Builds the job that clears proxy clients. For each client in the list from
 * MenuAttribute.SortPlugin, DeploymentLayout creates an ActivatorList and, in one selection case,
 * a MenuScope for data originators. Running it calls IncreaseStore on each child and logs which
 * clients changed. Each ActivatorList builds a fixed sequence of callbacks and client requests
 * around per-item clear requests, runs them one by one and records each element's description in
 * FeedbackData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PRIRORA.UtilsLib;
using PRIRORA.Utils.PropertyGrid;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;

using PRIRORA.AssignerService;
using PRIRORA.ConnectivityDiscovery;
using PRIRORA.NetworkTypes;


namespace Project {
    public class DeploymentLayout : IconStream {
        private List<ControlManager> clients;

        public DeploymentLayout(int queryID, string activeFont, List<ControlManager> sessionCache, EditorEditor uriHandle, SelectionEventArgs pathCache) : base(queryID, activeFont, default(System.Nullable<System.Threading.ThreadPriority>)) {
            Initialize(sessionCache, uriHandle, pathCache);
        }

        /// <summary>
        /// Differs from the other constructor only in the first base argument, an IconStream here
        /// instead of an int.
        /// </summary>
        public DeploymentLayout(IconStream queryID, string activeFont, List<ControlManager> sessionCache, EditorEditor uriHandle, SelectionEventArgs pathCache) : base(queryID, activeFont, default(System.Nullable<System.Threading.ThreadPriority>)) {
            Initialize(sessionCache, uriHandle, pathCache);
        }

        private void Initialize(List<ControlManager> clientList, EditorEditor mode, SelectionEventArgs selection) {
            clients = MenuAttribute.SortPlugin(clientList);
            foreach (ControlManager client in clients) {
                // File data is cleared only when selection is SelectionEventArgs.activeFont and
                // the client originates data; every client still gets an ActivatorList below.
                if (selection == SelectionEventArgs.activeFont && client.Details.CommandBehaviour == ClientDataBehaviour.DataOriginator) {
                    new MenuScope(this, "Clear file data for " + client.Details, client);
                }
                new ActivatorList(this, "Clear proxy client " + client.Details, client, mode);
            }
        }

        protected override void UpdatePath() {
            foreach (IconStream child in ReduceDomain) {
                child.IncreaseStore();
            }
            // The log entry is added after all children have run and lists every client in this
            // job, whatever each child did.
            FeedbackData.Add(new ClientModificationLogData{
                ModificationType = Modification.ChangeClients,
                DataModificationTime = System.DateTime.Now,
                ModifiedClientNames = clients.Select(GetClientName).ToList()
            });
        }

        private static string GetClientName(ControlManager client) {
            return client.Details.TagName;
        }
    }

    internal class ActivatorList : ImageSettings {
        private readonly EditorEditor mode;

        public ActivatorList(IconStream queryID, string activeFont, ControlManager sessionCache, EditorEditor uriHandle) : base(queryID, activeFont, sessionCache) {
            mode = uriHandle;
        }

        protected override void UpdatePath() {
            IEnumerable<IconStream> elements = BuildWorkElements();
            foreach (IconStream element in elements) {
                element.IncreaseStore();
                FeedbackData.Add(new WorkElementStringData{StringData = element.ReplaceWindow.UserDescription});
            }
        }

        private IEnumerable<IconStream> BuildWorkElements() {
            List<IconStream> elements = new List<IconStream>();

            // A mode equal to EditorEditor.activeFont picks the clean-mode callbacks; any other
            // value picks the refresh-mode ones.
            CallbackOpType callbackType = mode == EditorEditor.activeFont ? CallbackOpType.OnPreCleanModeWorkStart : CallbackOpType.OnPreRefreshModeWorkStart;
            elements.Add(new DirectoryTree(this, callbackType, Proxy.Details, default(System.Nullable<System.Threading.ThreadPriority>)));

            // The clean-mode request is sent in both modes; only the callbacks and the HideView
            // elements depend on mode.
            elements.Add(new PathTree(this, "Clear work start for " + Proxy.Details.TagName, Proxy, new ClientCommandModeWorkRequest(Proxy.Details.TagName, CommandMode.CleanMode)));
            var items = CleanCommand();
            // When CleanCommand returns a List, Reverse flips it in place, so items A, B, C become
            // clear requests for C, B, then A.
            items.Reverse();

            elements.AddRange(CreateClearItemElements(items));
            callbackType = mode == EditorEditor.activeFont ? CallbackOpType.OnCleanModeWorkCompleted : CallbackOpType.OnRefreshModeWorkCompleted;
            elements.Add(new DirectoryTree(this, callbackType, Proxy.Details, default(System.Nullable<System.Threading.ThreadPriority>)));
            // HideView elements are added only in clean mode, after the completed callback and
            // before the closing request.
            if (mode == EditorEditor.activeFont) {
                elements.AddRange(HideView(items));
            }

            // Every sequence ends by putting the client into maintenance mode.
            elements.Add(new PathTree(this, "Clear work finish for " + Proxy.Details.TagName, Proxy, new ClientCommandModeWorkRequest(Proxy.Details.TagName, CommandMode.MaintenanceMode)));
            return elements;
        }

        private IEnumerable<PathTree> CreateClearItemElements(IEnumerable<ProjectItemStatusData> items) {
            // ToList builds all PathTree elements at once, so each is created a single time even
            // if the result is enumerated again.
            return items.Select(CreateClearItemElement).ToList();
        }

        private PathTree CreateClearItemElement(ProjectItemStatusData item) {
            return new PathTree(this, "Clear item " + item.ItemName, Proxy, new ClientClearWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
