using System;

namespace PRIRORA.GraphicsAssignerLib.GroupAssigners
{
    /// <summary>
    /// A group assignment enable state that never changes; AlwaysEnabled is the one group
    /// assigners fall back to when they are given no enabler.
    /// </summary>
    public sealed class SimpleGroupAssignerEnabler : IHasGroupAssignmentEnableState
    {
        public static readonly SimpleGroupAssignerEnabler AlwaysEnabled = new SimpleGroupAssignerEnabler(GroupAssignerEnableState.Enabled);

        private SimpleGroupAssignerEnabler(GroupAssignerEnableState enableState)
        {
            EnableState = enableState;
        }

        public GroupAssignerEnableState EnableState { get; }

        /// <summary>
        /// The state is fixed, so the event is never raised.
        /// </summary>
        public event EventHandler EnableStateChanged
        {
            add { }
            remove { }
        }
    }
}
