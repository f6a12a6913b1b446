/*
 * Registers the routing snapshot as the "Routes" project item and links project save, load, clear
 * and shutdown to the injected Snapshotter and route unmaker. Save wraps the current snapshot in a
 * RouterHost.Memento, which is serialized with DataContract LZ4. Load unwraps that memento and
 * picks a load mode from the server's load arguments. Clear and SafeShutdown first drop all
 * lockdown tokens and then ask the unmaker to remove routes. Their matching Wait methods block
 * until Dante routing work drains or a timeout passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioServer.Routing;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.DanteDotNet;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace AudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    class PathTree : ServerBootstrapComponent, IProjectItem
    {
        private readonly Snapshotter variableCount;
        private readonly LocalClientRoutesUnmaker idHeader;
        static readonly SeverityTraceSource managerList = new SeverityTraceSource("AudioServer.Routing.ProjectItem", SourceLevels.Information);

        [ImportingConstructor]
        PathTree(Snapshotter nameToken, LocalClientRoutesUnmaker reasonCount)
        {
            variableCount = nameToken;
            idHeader = reasonCount;

            // Registration happens during construction. The Memento type is added to the LZ4
            // data-contract types so the serializer can handle RouterHost.Memento.
            Singleton<Project>.Instance.Client.AddProjectItem(this, MementoSerializationScheme.DataContractLz4);

            Singleton<Project>.Instance.Client.AddDataContractLz4Serialization(this, new List<Type>()
            {
                typeof(RouterHost.Memento)
            });
        }

        #region IProjectItem

        string IProjectItem.Name()
        {
            return "Routes";
        }

        string IProjectItem.FileName()
        {
            return "Routes";
        }

        int IProjectItem.DataMajorVersion()
        {
            return 1;
        }

        int IProjectItem.DataMinorVersion()
        {
            return 1;
        }

        bool IProjectItem.UnsavedData()
        {
            return variableCount.DataChanged;
        }

        void IProjectItem.Save(out ProjectItemMemento nameToken)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Project save is storing the current routes snapshot.");
            RouterHost.Memento projectMemento = new RouterHost.Memento(variableCount.CurrentSnapshot);
            IProjectItem projectItem = this;
            // UnsavedData is read here, before MarkAsSaved runs, so the memento records whether
            // data had changed at save time. Reversing these two steps would change the flag that
            // gets stored.
            nameToken = new ProjectItemMemento(projectMemento, projectItem.Name(), projectItem.FileName(), projectItem.DataMajorVersion(), projectItem.DataMinorVersion(), projectItem.UnsavedData());
            variableCount.MarkAsSaved();
        }

        void IProjectItem.ClearUnsavedDataFlag()
        {
            variableCount.ResetDataChanged();
        }

        /// <summary>
        /// A null memento or a memento of the wrong type throws. WithoutDanteRoutes takes
        /// precedence: if both load arguments are present, ownership override is not used.
        /// LoadFunction is called for each snapshotted route that cannot be made.
        /// </summary>
        void IProjectItem.Load(ProjectItemMemento nameToken)
        {
            if (nameToken.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }
            var memento = nameToken.Memento as RouterHost.Memento;
            if (memento == null)
            {
                throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", nameToken.Memento.GetType(), typeof(RouterHost.Memento)));
            }
            SnapshotLoadMode loadMode = SnapshotLoadMode.Standard;
            if (Singleton<Project>.Instance.Server.HasLoadArgument("WithoutDanteRoutes"))
            {
                loadMode = SnapshotLoadMode.WithoutDante;
            }
            else if (Singleton<Project>.Instance.Server.HasLoadArgument("WithOwnershipOverride"))
            {
                loadMode = SnapshotLoadMode.ReplaceExternal;
            }
            variableCount.LoadSnapshot(memento.Snapshot, loadMode, LoadFunction);
        }

        void IProjectItem.WaitForLoadCompletion()
        {
            ShowOutline();
        }

        void IProjectItem.Clear()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Project clear is asking the routing system to unmake all routes belonging to the local host.");
            // Lockdown tokens are dropped before any route is unmade. The snapshotter is then
            // marked as saved.
            EditImage();
            idHeader.UnmakeAllRoutes();
            variableCount.MarkAsSaved();
        }

        void IProjectItem.SafeShutdown()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Safe shutdown is asking the routing system to unmake all external routes belonging to the local host.");
            EditImage();
            idHeader.DropExternalRoutes();
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
            ShowOutline();
        }

        /// <summary>
        /// Any major version up to 1 is accepted, so 0 and 1 load but 2 is rejected. The minor
        /// version plays no part.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int nameToken)
        {
            return nameToken <= ((IProjectItem)this).DataMajorVersion();
        }

        #endregion

        #region local code

        /// <summary>
        /// These constants match the values the IProjectItem version methods return, but those
        /// methods use literals.
        /// </summary>
        public const int ProjectItemMajorVersion = 1;
        public const int ProjectItemMinorVersion = 1;

        void EditImage()
        {
            Singleton<LockdownRegistry>.Instance.DropAllTokens("ClearRoutingLockdowns");
        }

        static void LoadFunction(Route nameToken)
        {
            managerList.TraceEvent(TraceEventType.Error, 0, "Cannot make snapshotted route: " + nameToken.ToDecoratedString());
        }

        /// <summary>
        /// Returns at once when no Dante devices exist. Otherwise it polls once per second, and the
        /// 30000 ms limit is checked before each sleep, so a wait that reaches the limit ends at
        /// about 31 seconds. If work clears after three polls, about 3000 ms is logged.
        /// </summary>
        static void ShowOutline()
        {
            if (!DanteAPI.DevicesExists)
            {
                return;
            }
            // This first sleep comes before the stopwatch starts, so it is not counted in the
            // logged wait.
            Thread.Sleep(1000);
            var safeOutline = Stopwatch.StartNew();
            while (DanteAPI.Devices.RoutingWorkIsAvailable())
            {
                if (safeOutline.ElapsedMilliseconds > 30000L)
                {
                    managerList.TraceEvent(TraceEventType.Warning, 0, string.Format("Gave up waiting for async DAPI routing work to complete after {0} ms.", safeOutline.ElapsedMilliseconds));
                    break;
                }
                Thread.Sleep(1000);
            }
            safeOutline.Stop();
            if (safeOutline.ElapsedMilliseconds > 0L)
            {
                managerList.TraceEvent(TraceEventType.Verbose, 0, string.Format("Waited {0} ms for async DAPI routing work to complete.", safeOutline.ElapsedMilliseconds));
            }
        }
        #endregion
    }
}
