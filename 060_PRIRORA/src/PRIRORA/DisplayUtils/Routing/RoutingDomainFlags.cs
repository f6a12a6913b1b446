namespace PRIRORA.DisplayUtils.Routing {
    using System;

    /// <summary>
    /// Flags which control rendering of a single cell.
    /// </summary>
    [Flags]
    public enum RoutingDomainFlags {
        /// <summary>
        /// No flags set.
        /// </summary>
        None = 0,

        /// <summary>
        /// The channel is active.
        /// </summary>
        IsOnline = 1 << 0,

        /// <summary>
        /// The channel can be a source port.
        /// </summary>
        IsSource = 1 << 1,

        /// <summary>
        /// The channel can be a destination port.
        /// </summary>
        IsDestination = 1 << 2,

        /// <summary>
        /// The channel can be a source of this matrix.
        /// </summary>
        SubjectIsRoutable = 1 << 3,

        /// <summary>
        /// The channel is currently routed.
        /// </summary>
        SubjectIsRouted = 1 << 4,

        /// <summary>
        /// Any of the children are currently routed.
        /// </summary>
        AnyIsRouted = 1 << 5,

        /// <summary>
        /// Has no doc comment. Its meaning follows only from its name and from how renderers test
        /// it.
        /// </summary>
        SubjectIsRoutedToAnyChildren = 1 << 6,

        /// <summary>
        /// All of the children are currently routed.
        /// </summary>
        AllChildrenRouted = 1 << 7,

        /// <summary>
        /// The channel is currently selected.
        /// </summary>
        IsSelected = 1 << 8,
    }
}
