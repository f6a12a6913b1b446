/*
 * Repeats a discovery search: SearchPath calls ShowDockingPane every ten seconds until the
 * inherited wait handle is signaled, and it logs any exception instead of stopping. The progress
 * handler adds each found endpoint to the list carried as user state. The completion handler
 * passes the result to containerInstance subscribers and clears idInstance so the next pass can
 * start a search. Both handlers lock the same object as the search start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using PRIRORA.Severity;


namespace PRIRORA.ConnectivityDiscoveryLib
  { 
    public abstract class GroupFactory : Utils.VectorStreamPaneSite
      {
        public event EventHandler<FindCompletedEventArgs> containerInstance;

        protected static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ServiceDiscoveryBase",SourceLevels.Warning,true,false);
        /// <summary>
        /// Milliseconds SearchPath waits between search attempts.
        /// </summary>
        public const int childHandler = 10000;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Volatile so that a write from a discovery callback thread is seen by the thread that
        /// calls ShowDockingPane.
        /// </summary>
        protected volatile bool idInstance = false;

        protected object DeployMenuItem
          {
            get
              {
                return syncRoot;
              }
          }

        protected GroupFactory() : base()
          { }

        protected override void SearchPath()
          {
            Utils.ControlProviderPaneSite.DisconnectServer();
            // WaitOne returns false on timeout, so the loop retries every 10000 ms and exits once
            // the handle is signaled.
            while (!base.CloneTextFile.WaitOne(childHandler))
              {
                try
                  {
                    this.ShowDockingPane();
                  }
                catch (Exception ex)
                  {
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Error, 0, ex.ToString());
                  }
              }
          }

        public abstract void ShowDockingPane();

        protected void ExtractFunction(object sender, FindProgressChangedEventArgs e)
          {
            lock (this.DeployMenuItem)
              {
                List<EndpointDiscoveryMetadata> eDMList = e.UserState as List<EndpointDiscoveryMetadata>;
                if (eDMList != null)
                  {
                    eDMList.Add(e.EndpointDiscoveryMetadata);
                  }
              }
          }

        protected void ClearTextFile(object sender, FindCompletedEventArgs e)
          {
            lock (this.DeployMenuItem)
              {
                List<EndpointDiscoveryMetadata> eDMList = e.UserState as List<EndpointDiscoveryMetadata>;
                if (eDMList != null)
                  {
                    this.ClearTextFile(e);
                  }
              }
            // The flag is reset whether or not the result was forwarded, so the next SearchPath
            // pass can start a search.
            this.idInstance = false;
          }

        protected virtual void ClearTextFile(FindCompletedEventArgs e)
          {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            EventHandler<FindCompletedEventArgs> handler = this.containerInstance;
            if (handler != null)
              {
                handler(this, e);
              }
          }
      }
}
