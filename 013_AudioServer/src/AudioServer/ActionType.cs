/*
 * Answers the thread-context questions asked through IProvidesThreadContext by handing each one to
 * a different source. Snapshot recall is read from the CopyActivator flag of the shared
 * DialogStack. Project loading is true when any connected project reports it is applying a
 * memento. Route making is read from the injected routing server. MEF creates one shared instance,
 * exported both as ActionType and as IProvidesThreadContext, and the constructor registers that
 * instance with ThreadContextProviderManager.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.AudioServer.CentreSectionLib;

namespace AudioServer
{
    // Exports an instance of ActionType as a singleton global to anyone requesting one.
    [Export(typeof(ActionType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesThreadContext))]
    internal sealed class ActionType : IProvidesThreadContext
    {
        #region Construction

        private RoutingServer _routingServer;

        /// <summary>
        /// Sole constructor.
        ///     Registers itself as a ThreadContextProvider with SolraLorLib
        ///     so that its threads can answer questions such as  IsOnRouteMakingThread().
        /// </summary>
        [ImportingConstructor]
        public ActionType(RoutingServer routingServer)
        {
            _routingServer = routingServer;
            // The list is created before registration, so IsOnProjectLoadingThread already has an
            // empty list to scan once the manager can query this instance.
            _projects = [];
            ThreadContextProviderManager.Instance.RegisterThreadContextProvider(this);
        }
        #endregion


        #region Local Project Assignments

        private List<ProjectItem> _projects;

        internal void ConnectToolbox(ProjectItem project)
        {
            // Nothing checks for duplicates, but adding the same project twice does not change
            // what Any returns.
            _projects.Add(project);
        }

        public bool IsOnSnapshotRecallThread
        {
            get
            {
                return Singleton<DialogStack>.Instance.CopyActivator;
            }
        }

        public bool IsOnProjectLoadingThread
        {
            get
            {
                // Any returns false while no projects are connected.
                return _projects.Any(p => p.IsOnMementoApplyingThread);
            }
        }

        public bool IsOnRouteMakingThread
        {
            get
            {
                return _routingServer.IsOnRouteMakingThread;
            }
        }

        #endregion
    }
}
