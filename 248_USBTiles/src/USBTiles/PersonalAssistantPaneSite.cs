/*
 * Drives switch-operated indicator tiles in test modes: a single tile whose state JoinActivity
 * sets and switch presses flip or clear, and a group tile that owns numbered child tiles and steps
 * one lit position through them. The group forwards the test mode, activity start and colour to
 * every child, so parent and children always share one mode. Each state change reaches the
 * displays through ExitProject, which sends one of two inherited event values.
 */
using System.Collections.Generic;
using PRIRORA;
using PRIRORA.NetworkTypes;

namespace USBTiles
{

    public class PaneLoaderPaneSite : ActivityListPaneSite
    {
        /// <summary>
        /// Last state sent by this tile; only the single tile's Input reads it, to toggle in Auto
        /// mode.
        /// </summary>
        private bool nextContainer;

        public PaneLoaderPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance,
                                   int userDataAvailable)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable)
        {

        }

        internal override void JoinActivity()
        {


            // Manual starts in the true state so each press can clear it; every other mode starts
            // false.
            switch (JoinEmulator)
            {
                case TileTestModeType.None:
                case TileTestModeType.Auto:
                case TileTestModeType.Video:
                    nextContainer = false;
                    break;
                case TileTestModeType.Manual:
                    nextContainer = true;
                    break;
            }

            ExitProject(nextContainer);
        }


        protected override void Input(ValueEventArgs e)
        {
            var switchValueEventArgs = e as SwitchValueEventArgs;

            if (switchValueEventArgs == null) return;

            // Releases and other switch values are ignored; only a push acts.
            if (!(switchValueEventArgs.SwitchValue == SwitchEventType.Pushed)) return;

            switch (JoinEmulator)
            {
                case TileTestModeType.None:
                    break;
                case TileTestModeType.Auto:
                    // Auto flips the stored state, so alternate presses send true and false.
                    nextContainer = !nextContainer;
                    ExitProject(nextContainer);
                    break;
                case TileTestModeType.Manual:
                    // Manual only clears; the true state comes back only through JoinActivity.
                    ExitProject(false);
                    break;
                case TileTestModeType.Video:
                    break;
            }
        }

        internal virtual void ExitProject(bool newFilter)
        {
            // true sends syncObjectInitialized and false sends keywordsCollection, both inherited.
            SendToDisplays(newFilter ? syncObjectInitialized : keywordsCollection);
        }
    }

    internal class ControlDictionaryPaneSite : PaneLoaderPaneSite
    {
        private readonly List<PaneLoaderPaneSite> dataList = new List<PaneLoaderPaneSite>();
        private readonly int logID;
        /// <summary>
        /// Position in the press cycle, 0 to logID + 1: values below logID select a child, logID
        /// selects this tile and logID + 1 is the all-off step.
        /// </summary>
        private int nodeID;

        public ControlDictionaryPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance,
                                          int userDataAvailable, int containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable)
        {
            // With a count below 1 no children are made and logID stays 0, so the cycle covers
            // only this tile and the all-off step.
            if (containerInstance < 1) return;

            logID = containerInstance;

            for (int c = 1; c <= logID; c++)
            {
                // Children get suffixes .LED1 to .LEDn and share every other constructor argument.
                dataList.Add(new PaneLoaderPaneSite(childHandler + ".LED" + c, sessionPosition, idInstance,
                                                          userDataAvailable));
            }
        }

        public override TileTestModeType JoinEmulator
        {
            get
            {
                return base.JoinEmulator;
            }
            set
            {
                base.JoinEmulator = value;

                foreach (PaneLoaderPaneSite testCasedItem in dataList)
                {
                    testCasedItem.JoinEmulator = value;
                }
            }
        }

        internal override void JoinActivity()
        {
            nodeID = 0;

            base.JoinActivity();

            foreach (PaneLoaderPaneSite testCasedItem in dataList)
            {
                testCasedItem.JoinActivity();
            }

        }

        protected override void Input(ValueEventArgs e)
        {
            var switchValueEventArgs = e as SwitchValueEventArgs;

            if (switchValueEventArgs == null) return;

            if (!(switchValueEventArgs.SwitchValue == SwitchEventType.Pushed)) return;

            switch (JoinEmulator)
            {
                case TileTestModeType.None:
                    break;
                case TileTestModeType.Auto:
                    // Example with logID 2: presses at positions 0 and 1 light child 0 then child
                    // 1, position 2 lights this tile, position 3 clears everything, then the
                    // position wraps to 0.
                    if (nodeID < logID)
                    {
                        ExitProject(false);

                        for (int c = 0; c < dataList.Count; c++)
                        {
                            dataList[c].ExitProject((nodeID == c));
                        }
                    }
                    else
                    {
                        ExitProject(nodeID == logID);

                        foreach (PaneLoaderPaneSite testCasedItem in dataList)
                        {
                            testCasedItem.ExitProject(false);
                        }
                    }
                    break;
                case TileTestModeType.Manual:

                    // Manual clears one tile per press in the same order, starting from the
                    // all-true state JoinActivity set; position logID + 1 does nothing.
                    if (nodeID < logID)
                    {
                        dataList[nodeID].ExitProject(false);
                    }
                    else if (nodeID == logID)
                    {
                        ExitProject(false);
                    }
                    break;
                case TileTestModeType.Video:
                    break;
            }

            nodeID++;

            // Past logID + 1 the position wraps to 0, giving logID + 2 presses per cycle.
            if (nodeID <= logID + 1) return;

            nodeID = 0;
        }

        public override void ReduceToolbox(LedColourType childHandler)
        {
            base.ReduceToolbox(childHandler);

            foreach (PaneLoaderPaneSite testCasedItem in dataList)
            {
                testCasedItem.ReduceToolbox(childHandler);
            }
        }
    }
}
