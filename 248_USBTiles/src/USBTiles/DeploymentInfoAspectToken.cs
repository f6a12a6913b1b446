/*
 * Singleton that keeps a test mode and a list of registered TreeNodeInfoAspectToken objects. The
 * mode is changed either directly or by the "TileTestModeMonitor" assigner's DisplayChanged event.
 * Each change is pushed to every registered object and switches BuilderSettingsAspectToken on or
 * off. In Auto mode a timer cycles red, green, blue every 2000 ms and hands the current colour to
 * each registered object through ToggleDatabase; any other mode stops the timer. Registration and
 * colour cycling lock the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace USBTiles
{
    public class DeploymentInfoAspectToken : Singleton<DeploymentInfoAspectToken>
    {
        private readonly List<TreeNodeInfoAspectToken> previousNames =
            new List<TreeNodeInfoAspectToken>();

        /// <summary>
        /// Stays disarmed until Auto mode starts it through RebuildLine.
        /// </summary>
        private readonly Timer childCancel;

        private TileTestModeType cancelAvailable;

        /// <summary>
        /// Colour applied on the next step; after each application it moves on to the next of red,
        /// green and blue.
        /// </summary>
        private LedColourType childPath = LedColourType.Red;

        public DeploymentInfoAspectToken()
        {


            childCancel = new Timer(CleanMethod);
            childCancel.Change(Timeout.Infinite, Timeout.Infinite);


            // Its DisplayChanged events arrive in ChangeResource, which turns them into mode
            // changes.
            EventAssignerControl modeMonitor = new EventAssignerControl("TileTestModeMonitor", AssignerRegularity.Fixed,

                                                        0, 0);
            modeMonitor.DisplayChanged += ChangeResource;
        }

        ~DeploymentInfoAspectToken()
        {
            if (childCancel != null)
            {
                childCancel.Dispose();
            }
        }

        public void ReduceGroup()
        {

        }

        /// <summary>
        /// An object already in the list is ignored; a new one receives the current mode before it
        /// is added, so it starts in step with the others.
        /// </summary>
        public void ReduceRegistry(TreeNodeInfoAspectToken queryID)
        {
            lock (previousNames)
            {
                if (!previousNames.Contains(queryID))
                {
                    queryID.FormatActivity = BatchBuildEmulator;
                    previousNames.Add(queryID);
                }
            }
        }

        private void ChangeResource(object activeFont, ValueEventArgs queryID)
        {
            // Events that do not carry a TileTestModeType are ignored.
            var modeEvt = queryID as EnumValueEventArgs<TileTestModeType>;

            if (modeEvt != null)
            {
                BatchBuildEmulator = modeEvt.EnumValue;
            }
        }

        public TileTestModeType BatchBuildEmulator
        {
            get
            {
                return cancelAvailable;
            }
            set
            {
                cancelAvailable = value;

                // None disables BuilderSettingsAspectToken and every other mode enables it.
                if (value == TileTestModeType.None)
                {
                    Singleton<BuilderSettingsAspectToken>.Instance.FormatActivity(false);
                }
                else
                {
                    Singleton<BuilderSettingsAspectToken>.Instance.FormatActivity(true);
                }

                foreach (TreeNodeInfoAspectToken testStatusProvider in previousNames)
                {
                    testStatusProvider.FormatActivity = value;
                }

                if (value == TileTestModeType.Auto)
                {
                    // Resets to red and runs one step at once so red appears immediately; the lock
                    // is the same one CleanMethod takes, which works because Monitor locks are
                    // reentrant.
                    lock (previousNames)
                    {
                        childPath = LedColourType.Red;
                        CleanMethod(null);
                    }
                    // Starts the repeating timer, so green follows 2000 ms after the immediate red
                    // step.
                    RebuildLine();
                }
                else
                {
                    ToggleContext();
                }
            }
        }

        private void RebuildLine()
        {
            // First tick after 2000 ms, then one every 2000 ms.
            childCancel.Change(2000, 2000);
        }

        private void ToggleContext()
        {
            childCancel.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Timer callback on a thread-pool thread, and also called directly with null; the argument
        /// is unused. It applies the current colour to every object, then advances red → green →
        /// blue → red.
        /// </summary>
        private void CleanMethod(Object queryID)
        {
            lock (previousNames)
            {
                foreach (TreeNodeInfoAspectToken testGroup in previousNames)
                {
                    testGroup.ToggleDatabase(childPath);
                }

                switch (childPath)
                {
                    case LedColourType.Red:
                        childPath = LedColourType.Green;
                        break;
                    case LedColourType.Green:
                        childPath = LedColourType.Blue;
                        break;
                    case LedColourType.Blue:
                        childPath = LedColourType.Red;
                        break;
                }
            }



        }

    }
}
