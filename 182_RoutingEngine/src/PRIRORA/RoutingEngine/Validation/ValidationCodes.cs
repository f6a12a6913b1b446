namespace PRIRORA.RoutingEngine.Validation
{
    using System;

    /// <summary>
    /// Describes possible validation codes.
    /// </summary>
    [Flags]
    public enum ValidationCodes
    {
        /// <summary>
        /// Denotes none applies.
        /// </summary>
        None = 0,

        /// <summary>
        /// Denotes a change is permitted.
        /// </summary>
        Permitted = 1,

        /// <summary>
        /// Denotes a change is overriden by one or more other changes.
        /// </summary>
        Overriden = 2,

        /// <summary>
        /// Denotes resources are fully exclusive.
        /// </summary>
        Exclusive = 4,

        /// <summary>
        /// Denotes resources are being used by owner routes.
        /// </summary>
        ExistingOwnerRoutes = 8,

        /// <summary>
        /// Denotes resources are being used by guest routes.
        /// </summary>
        ExistingGuestRoutes = 16,
    }
}
