namespace PRIRORA.FrontPanel.Shared.Core.Constants
{
    /// <summary>
    /// Names of the screen regions that assigner functions bring up, given as a function's legend.
    /// </summary>
    public static class AssignerRegions
    {
        /// <summary>
        /// The strip's routing view region.
        /// </summary>
        public const string Routes = "Routes";
    }
}
