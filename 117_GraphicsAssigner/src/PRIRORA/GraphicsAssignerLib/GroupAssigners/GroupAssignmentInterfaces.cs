/*
 * Defines a two-state enable flag and an interface exposing it with a change event.
 */
using System;

namespace PRIRORA.GraphicsAssignerLib.GroupAssigners
{
    public enum GroupAssignerEnableState
    {
        Enabled, Disabled
    }

    public interface IHasGroupAssignmentEnableState
    {
        GroupAssignerEnableState EnableState { get; }

        event EventHandler EnableStateChanged;
    }
}
