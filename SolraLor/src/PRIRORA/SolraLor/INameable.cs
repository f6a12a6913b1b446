using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Something with a name that can be changed, telling of each change.
    /// </summary>
    public interface INameable
    {
        string Name { get; set; }

        event EventHandler<NameChangedEventArgs> NameChanged;
    }
}
