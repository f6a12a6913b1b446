using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using DbType = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace RouterCard
{
    /// <summary>
    /// <see cref="SourceIOBuilder"/> for the Madi base I/O device.
    /// </summary>
    internal sealed class DatabaseListActivityService : ContextFactoryActivityService
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseListActivityService"/> class.
        /// </summary>
        /// <param name="environment">The environment.</param>
        public DatabaseListActivityService(IEnvironment environment)
            : base(environment)
        {
        }

        #endregion

        #region Overrides of SourceIOBuilderBase

        /// <summary>
        /// Gets the device class.
        /// </summary>
        /// <value>
        /// The device class.
        /// </value>
        public override Signals SavePluginAndClonePane { get { return Signals.Audio; } }
        /// <summary>
        /// Gets the device type.
        /// </summary>
        /// <value>
        /// The device type.
        /// </value>
        public override ushort ReduceOutlineAndClonePane{get { return 1; }}

        #endregion

        /// <summary>
        /// Gets the summing count of the built device I/O.
        /// </summary>
        /// <value>
        /// The summing count.
        /// </value>
        public override uint windowInitializedAndlogCount { get { return uint.MaxValue; } }

        /// <summary>
        /// Given the I/O style, return the number of types that the <see cref="IoFamilyProfile"/> will build.
        /// </summary>
        /// <param name="ioStyle">The I/O style.</param>
        /// <returns>The number of types that are needed.</returns>
        protected override Int32 ReduceTeltanexAndClonePane(DbType ioStyle)
        {
            // The audio base device builds a single type for every I/O style, including None,
            // which is not rejected here.
            return 1;
        }
    }
}
