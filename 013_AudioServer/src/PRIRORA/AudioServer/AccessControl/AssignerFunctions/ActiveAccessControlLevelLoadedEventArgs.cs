/*
 * Immutable event payload that pairs a surface regularity, local or remote, with the level event
 * for one index. This lets a single manager event serve every active-level function, each picking
 * only the events meant for it.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AccessControlArgs;
using System;

namespace PRIRORA.AudioServer.AccessControl.AssignerFunctions
{
    public class ActiveAccessControlLevelLoadedEventArgs : EventArgs
    {
        private readonly AssignerRegularity regularity;
        private readonly ActiveAccessControlLevelEventArgs activeAccessControlLevelEventArgs;

        public ActiveAccessControlLevelLoadedEventArgs(AssignerRegularity regularity, ActiveAccessControlLevelEventArgs activeLevel)
        {
            this.regularity = regularity;
            this.activeAccessControlLevelEventArgs = activeLevel;
        }

        public AssignerRegularity Regularity
        {
            get { return regularity; }
        }

        public ActiveAccessControlLevelEventArgs AccessControlLevelEventArgs
        {
            get { return activeAccessControlLevelEventArgs; }
        }
    }
}
