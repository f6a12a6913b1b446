namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// The outcome of registering or adjusting a permission with the <see cref="PermissionsManager"/>.
    /// </summary>
    public enum Result
    {
        /// <summary>The permission is now held.</summary>
        Registered,

        /// <summary>An equal permission was held already.</summary>
        Exists,

        /// <summary>One for the same client and target was held; the new one took its place.</summary>
        ExistsButAdjusted,

        ExistsButInvisible,

        InsufficientAuthority,

        HigherPriorityPresent,

        InvalidPermission,
    }
}
