namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Designates that this object and all of its child bindings should be loaded
    /// only once the trusted assigner space is loaded.
    /// </summary>
    public interface ILoadsWithinAssignerSpace
    {
        /// <summary>
        /// Called once the assigner scope is available, so bindings are not made before it exists.
        /// </summary>
        void LoadInScope(AssignerScope assignerScope);
    }
}
