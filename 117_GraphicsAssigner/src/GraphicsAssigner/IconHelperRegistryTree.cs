/*
 * Draws a static image on one control group, choosing between two function group descriptions
 * (image name, qualifier, zone, subzone) by a connected flag. ResolveDockingPane changes the flag
 * and the enable source raises childUrl. Both lead to UpdateState, which writes the chosen
 * description and enable state into sharedState under stateLock and signals stateChanged. A
 * background thread wakes on that signal and copies sharedState under the same lock. It then
 * either looks up and navigates to the function group or empties the control group. The
 * constructor throws if the control group cannot be found.
 */
using System;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Static image of a control group, chosen by the connected state
    /// </summary>
    public class IconHelperRegistryTree
    {
        public static readonly SeverityTraceSource urlList =
            new SeverityTraceSource("TileStaticGroupAssigner", true);

        private readonly object stateLock = new object();
        /// <summary>
        /// As an AutoResetEvent, several Set calls before the thread wakes collapse into one pass,
        /// which reads only the latest sharedState.
        /// </summary>
        private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);
        /// <summary>
        /// When no source is passed, PackageSiteRegistryTree.urlList is used.
        /// </summary>
        private readonly DialogInfoRegistryTree enableSource;
        private readonly RegistryTree controlGroup;
        private readonly string imageName;
        private readonly AssignerRegularity qualifier;
        private readonly int zone;

        private readonly int subZone;
        private readonly string connectedImageName;
        private readonly AssignerRegularity connectedQualifier;
        private readonly int connectedZone;
        private readonly int connectedSubZone;
        private bool connected;
        /// <summary>
        /// Written by UpdateState and read by the assign thread, both only inside stateLock.
        /// </summary>
        private ImageState sharedState;

        /// <summary>
        /// The thread copies this into its own local value, so it works on a snapshot after
        /// releasing the lock while UpdateState may overwrite sharedState.
        /// </summary>
        private struct ImageState
        {
            public string ImageName;
            public AssignerRegularity Qualifier;
            public int Zone;
            public int SubZone;
            public PartitionInvokerRegistryTree EnableState;

            public void CopyFrom(ImageState other)
            {
                ImageName = other.ImageName;
                Qualifier = other.Qualifier;
                Zone = other.Zone;
                SubZone = other.SubZone;
                EnableState = other.EnableState;
            }
        }

        public IconHelperRegistryTree(string groupName, AssignerRegularity groupRegularity, int groupIndex, int groupSubIndex,
                        string imageName, AssignerRegularity qualifier, int zone, int subZone, string connectedImageName,
                        AssignerRegularity connectedQualifier, int connectedZone, int connectedSubZone,
                        DialogInfoRegistryTree enableSource = null)
        {
            this.enableSource = enableSource ?? PackageSiteRegistryTree.urlList;

            ControlGroupId controlGroupId = new ControlGroupId(groupName, groupRegularity, groupIndex, groupSubIndex);
            // A null result means the group was not found; it is traced and thrown as
            // ArgumentException before the thread is created.
            this.controlGroup = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);
            if (null == this.controlGroup)
            {
                IconHelperRegistryTree.urlList.TraceEvent(TraceEventType.Error, 0,
                                    "TileSelectedPathGroupAssigner: Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " +
                                            controlGroupId);
            }
            this.imageName = imageName;
            this.qualifier = qualifier;
            this.zone = zone;
            this.subZone = subZone;
            this.connectedImageName = connectedImageName;
            this.connectedQualifier = connectedQualifier;
            this.connectedZone = connectedZone;
            this.connectedSubZone = connectedSubZone;

            // Start the thread
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = string.Format("TileStaticGroupAssigner {0} Assign Thread", groupName)
            };
            StoreEventArgsStubLoader.QuoteOptions(thread);
            // The thread starts before the first UpdateState, but the event keeps a Set until
            // WaitOne consumes it, so the initial draw is not lost either way.
            thread.Start();

            // Do an initial draw
            this.connected = false;
            this.enableSource.childUrl += OnEnableStateChanged;
            // The initial draw uses the unconnected image and the enable source's state at this
            // moment.
            UpdateState();
        }

        /// <summary>
        /// Current Connected state
        /// </summary>
        /// <param name="isConnected">Whether connected or not</param>
        public void ResolveDockingPane(bool isConnected)
        {
            // Repeating the current value queues no redraw.
            if (connected == isConnected)
            {
                return;
            }

            connected = isConnected;
            UpdateState();
        }

        private void OnEnableStateChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            lock (stateLock)
            {
                if (connected)
                {
                    sharedState.ImageName = connectedImageName;
                    sharedState.Qualifier = connectedQualifier;
                    sharedState.Zone = connectedZone;
                    sharedState.SubZone = connectedSubZone;
                    // The connected image is always marked with the same enable value that the
                    // thread checks, so it is drawn whatever the enable source reports.
                    sharedState.EnableState = PartitionInvokerRegistryTree.urlList;
                }
                else
                {
                    sharedState.ImageName = imageName;
                    sharedState.Qualifier = qualifier;
                    sharedState.Zone = zone;
                    sharedState.SubZone = subZone;
                    // Only the unconnected image depends on the enable source.
                    sharedState.EnableState = enableSource.EnableState;
                }
            }
            // Set is called after the lock is released, so the woken thread can take stateLock
            // without waiting on this caller.
            stateChanged.Set();
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            ImageState logic = new ImageState();

            // WaitOne has no timeout, so this loop blocks between signals and runs until the
            // background thread ends with the process.
            while (stateChanged.WaitOne())
            {
                try
                {
                    // Copy the shared data under lock
                    lock (stateLock)
                    {
                        logic.CopyFrom(sharedState);
                    }

                    // Any other enable state empties the control group through
                    // AllocateToolboxAndTestStream instead of drawing.
                    if (PartitionInvokerRegistryTree.urlList == logic.EnableState)
                    {
                        FunctionGroupId groupId = new FunctionGroupId(logic.ImageName, logic.Qualifier,
                                                                      logic.Zone, logic.SubZone);
                        // A null registration means no such function group exists; it is traced,
                        // and the control group keeps its current image.
                        MenuStream registration =
                            Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(groupId);
                        if (null != registration)
                        {
                            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroup, registration);
                        }
                        else
                        {
                            urlList.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", groupId);
                        }
                    }
                    else
                    {
                        Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(controlGroup);
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is traced, and the loop carries on, so one failing pass
                    // does not stop later redraws.
                    urlList.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
