/*
 * Defines a read-only contract: implementers expose two integer properties, each with only a
 * getter.
 */
namespace AssignerGroups.Debugger
{
    #region ResourceConverter

    /// <summary>Interface for New resources.</summary>
    internal interface ResourceConverter
    {
        int AddSelection { get; }

        int DetachDockingPane { get; }
    }
    #endregion
}
