namespace PRIRORA.RoutingEngine.IO
{
    using System;
    using PRIRORA.SolraLor;

    /// <summary>
    /// Denotes an implementing type has legs.
    /// </summary>
    public interface IHasLegs
    {
        /// <summary>
        /// Gets a format.
        /// </summary>
        ILabelsFormat FormatLabeller { get; }

        /// <summary>
        /// Obtains the current number of legs.
        /// </summary>
        /// <returns>Returns the number of legs.</returns>
        int NumLegs();

        /// <summary>
        /// Provides notification regarding a change in leg count configurations.
        /// </summary>
        event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;
    }
}
