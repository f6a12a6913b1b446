using System;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Instance of the action list
    /// </summary>
    public class PressReleaseFunction : DisableableAssignerFunction
    {
        // Warning this is a reference to an action so shoudln't be stored with normal variables
        private System.Action m_releaseAction;

        // Warning this is a reference to an action so shoudln't be stored with normal variables
        private System.Action m_pressAction;

        /// <summary>
        /// Construct our Modifiable function
        /// </summary>
        /// <param name="title">The function name</param>
        /// <param name="regularity">The function regularity</param>
        /// <param name="tile">The tile on the panel</param>
        /// <param name="information">The function index</param>
        public PressReleaseFunction(string title, AssignerRegularity regularity, int tile, int information)
            : base(title, regularity, tile, information, DisplayAs.DisplayAsString)
        {
        }

        /// <summary>
        /// The action run on a switch release
        /// </summary>
        public System.Action OnReleased
        {
            // Kept as a delegate so the owner can attach behaviour after construction; null means
            // release does nothing.
            get { return m_releaseAction; }
            set { m_releaseAction = value; }
        }

        /// <summary>
        /// The action run on a switch press
        /// </summary>
        public System.Action OnPressed
        {
            // Null means a press does nothing.
            get { return m_pressAction; }
            set { m_pressAction = value; }
        }

        /// <summary>
        /// Received a Switch so run the matching action
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void Input(ValueEventArgs e)
        {
            // Non-switch events and switch values other than Press and Release are ignored.
            var v = e as SwitchValueEventArgs;
            if (null != v)
            {
                // If we have an action then run it
                if ((v.SwitchValue == SwitchEventType.Release) && (null != m_releaseAction))
                {
                    // Send the release to the tile drive target
                    m_releaseAction();
                }
                else if ((v.SwitchValue == SwitchEventType.Press) && (null != m_pressAction))
                {
                    // Send the press to the tile drive target
                    m_pressAction();
                }
            }
        }
    }
}
