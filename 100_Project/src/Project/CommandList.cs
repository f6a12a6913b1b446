/*
 * A MenuLayout that starts in the ConditionStream.sessionPosition state and forwards each
 * docking-pane call to another CommandList.
 */
using System;

#region Using directives

#endregion

namespace Project
{
    public class CommandList : MenuLayout
    {
        #region Instance data

        private CommandList destination;

        #endregion

        public CommandList(string description, bool option)
            : base(description, option)
        {
            CleanTextFile = ConditionStream.sessionPosition;
        }

        #region MenuHandler

        /// <summary>
        /// Destination must be assigned before this runs; if it is null, the call throws
        /// NullReferenceException.
        /// </summary>
        public override void FindDockingPane(EventArgs dataArgs) {
            Destination.UnregisterProcess(dataArgs);
        }
        #endregion
        #region Properties

        public CommandList Destination
        {
            get { return destination; }
            set { destination = value; }
        }

        #endregion
    }
}
