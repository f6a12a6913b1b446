/*
 * Runs a UDP discovery search for endpoints implementing TContract, with at most one search
 * running at a time. Each ShowDockingPane call starts a five-second asynchronous find and passes a
 * new result list as user state. The base class's handlers fill that list, raise the completion
 * event and clear the busy flag.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Discovery;


namespace PRIRORA.ConnectivityDiscoveryLib
  {
    public class EmulatorSite<TContract> : GroupFactory
    {
        public sealed override void ShowDockingPane()
          {
            // This is a test-and-set under the lock, so a call that arrives while a find is
            // running returns without starting another.
            lock (this)
              {
                if (this.idInstance)
                  {
                    return;
                  }
                this.idInstance = true;
              }
            FindCriteria criteria = new FindCriteria(typeof(TContract));
            criteria.Duration = TimeSpan.FromSeconds(findDurationSeconds);
            lock (this.DeployMenuItem)
              {
                try
                  {
                    this.discoveryClient.FindAsync(criteria, new List<EndpointDiscoveryMetadata>());
                  }
                catch
                  {
                    // Clear the busy flag before rethrowing; otherwise no later call could start a
                    // find.
                    lock (this)
                      {
                        this.idInstance = false;
                      }
                    throw;
                  }
              }
          }

        private const int findDurationSeconds = 5;
        readonly private DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());

        public EmulatorSite() : base()
          {
            this.discoveryClient.FindCompleted += new EventHandler<FindCompletedEventArgs>(this.ClearTextFile);
            this.discoveryClient.FindProgressChanged += new EventHandler<FindProgressChangedEventArgs>(this.ExtractFunction);
          }
    }
}
