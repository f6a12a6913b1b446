/*
 * Applies the input route inhibit to the paths that use a PathLive block. Each instance builds its
 * settings through a factory and listens to the inhibit function. After JoinCommand it also
 * listens for changes to the block's set of users, and either event recomputes which paths this
 * instance claims. Claims go through one static DiskService shared by all instances, so a path is
 * only released when no other instance still claims it.
 */
using System;
using System.Diagnostics;

using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class ProjectHelper
    {
        protected static readonly SeverityTraceSource trace;
        private DockingPaneOptions settingsBlock;
        private static readonly DiskService streamUsers;
        private AddinStream pathLiveBlock;

        static ProjectHelper()
        {
            trace = new SeverityTraceSource("PathLiveSettingsHandler");
            streamUsers = new DiskService(SetInputRouteInhibit, "PathLiveInputRouteInhibit");
        }

        public ProjectHelper(AssignerRegularity assignerGroup, int xPosition) : this(assignerGroup, xPosition, (group, x) => new DockingPaneOptions(group, x, AutoSection.Section1))
        {
        }

        protected ProjectHelper(AssignerRegularity assignerGroup, int xPosition, Func<AssignerRegularity, int, DockingPaneOptions> createSettings)
        {
            SettingsBlock = createSettings(assignerGroup, xPosition);
            AttachSettings(SettingsBlock);
        }

        protected DockingPaneOptions SettingsBlock
        {
            get { return settingsBlock; }
            private set { settingsBlock = value; }
        }

        private void AttachSettings(DockingPaneOptions settings)
        {
            settings.InputRoutingInhibitFunction.nextGenerator += OnInputRouteInhibitChanged;
        }

        public void JoinCommand(AddinStream block)
        {
            if (pathLiveBlock == null)
            {
                pathLiveBlock = block;
                SettingsBlock.DeleteStub(block);

                // AllocateStore on the block clears its cached user set before raising this event,
                // so FreeStream is rebuilt when it is read afterwards.
                block.pathAvailable += OnUsersChanged;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Request to register PathLive system but one is already registered.");
            }
        }

        private bool IsInputRouteInhibited()
        {
            return SettingsBlock.InputRoutingInhibitFunction.ClearControl;
        }

        private void OnUsersChanged(object sender, EventArgs e)
        {
            // A change of users only matters while the inhibit is in force.
            if (IsInputRouteInhibited())
            {
                UpdateInputRouteInhibit();
            }
        }

        private void OnInputRouteInhibitChanged(object sender, EventArgs e)
        {
            UpdateInputRouteInhibit();
        }

        private void UpdateInputRouteInhibit()
        {
            if (pathLiveBlock != null)
            {
                // Passing null claims no paths. For example, if this instance held {p1, p2} and
                // another instance holds {p2}, turning the inhibit off sets false only on p1.
                streamUsers.ChangeVector(this, IsInputRouteInhibited() ? pathLiveBlock.FreeStream : null);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Can't update input route inhibit as setting block doesn't have linked PathLive system.");
            }
        }

        private static void SetInputRouteInhibit(Path path, bool inhibit)
        {
            // Paths whose Hma block is not a NetworkStream are left unchanged.
            if (path.GetProcessingBlock(Path.ProcessingBlockType.Hma) is NetworkStream stream)
            {
                stream.EnableWindow(inhibit);
            }
        }
    }
}
