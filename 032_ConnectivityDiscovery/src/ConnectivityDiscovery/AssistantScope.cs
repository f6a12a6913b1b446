/*
 * Acts as one process-wide relay between a single NodeQueue and any number of listeners. HidePage
 * attaches the NodeQueue once and subscribes ReducePage and EditBookmark to its sessionCache and
 * uriHandle events. Those methods pass each event on to the handlers added through InsertForm and
 * CleanDeployment. Status reads and DeleteSymbol go through the stored NodeQueue and fall back to
 * defaults until HidePage has run.
 */
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;

namespace PRIRORA.ConnectivityDiscoveryLib {
    public class AssistantScope : Singleton<AssistantScope> {

        #region OBJECT MEMBERS

        /// <summary>
        /// Set once by HidePage and null until then, which every accessor checks.
        /// </summary>
        private NodeQueue valuesInstance;
        private NodeQueue.PluginAttribute cancelMap;
        private NodeQueue.PageList firstUrl;
        #endregion

        #region CONSTRUCTION
        public AssistantScope() {
        }
        #endregion


        #region API
        public void HidePage(NodeQueue queryID) {
            if (valuesInstance == null) {
                this.valuesInstance = queryID;
                this.valuesInstance.sessionCache           += new NodeQueue.PluginAttribute(this.ReducePage);
                this.valuesInstance.uriHandle += new NodeQueue.PageList(this.EditBookmark);
            } else {
                // A second call throws instead of replacing the source, so only the first
                // NodeQueue's events are relayed.
                throw new System.InvalidOperationException("AddConnectivitySetter: cannot add more than one ConnectivitySetter!");
            }
        }


        #region forward of connectivity events

        private void ReducePage(FileCollection queryID) {
            // Copying to a local ensures the delegate that was null-checked is the one invoked.
            NodeQueue.PluginAttribute d = this.cancelMap;
            if (d != null) d(queryID);
        }
        private void EditBookmark(bool queryID) {
            NodeQueue.PageList d = this.firstUrl;
            if (d != null) d(queryID);
        }
        /// <summary>
        /// Handlers may be added before HidePage; they start firing once a source is attached.
        /// </summary>
        public void InsertForm(NodeQueue.PluginAttribute queryID) {
            this.cancelMap += queryID;
        }
        public void CleanDeployment(NodeQueue.PageList queryID) {
            this.firstUrl += queryID;
        }
        #endregion

        #region Query Connectivity Status aka Accessor Functions

        public FileCollection UpdateBitmap {
            get {
                if (this.valuesInstance == null) 
                    return FileCollection.queryID;
                return this.valuesInstance.CleanDockingPane;
            }
        }
        public bool OrderQueue {
            get {
                return (this.valuesInstance != null && this.valuesInstance.SplitFunction);
            }
        }
        public bool CopyServer {
            get {
                // True only when none of the three ProcessUtil flags is set.
                return 
                    !ProcessUtil.IsInDevelopmentMode && 
                    !ProcessUtil.IsOnAConsole        && 
                    !ProcessUtil.PretendOnAConsole;
            }
        }
        #endregion


        #region Connectivity Writer/Reader
        //Note: there will never be more then one connection
        public void DeleteSymbol(FileCollection queryID) {
            // With no attached NodeQueue the value is silently dropped.
            if (this.valuesInstance != null) {
                this.valuesInstance.GenerateReference(queryID);
            }
        }
        #endregion



        #endregion
    }
}
