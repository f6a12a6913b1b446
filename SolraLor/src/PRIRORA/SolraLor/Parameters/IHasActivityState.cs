using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// Something that can be active or not, telling of each change.
    /// </summary>
    public interface IHasActivityState
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
