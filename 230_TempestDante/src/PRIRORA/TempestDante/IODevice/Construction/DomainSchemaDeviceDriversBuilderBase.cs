using System.ComponentModel.Composition;
using NetHost = PRIRORA.SolraLor.Domains.Host;
using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *

    /// <summary>
    /// Base class for a component that can build Dante device drivers from
    /// host objects belonging to Dante domain schemas.
    /// </summary>
    internal abstract class DomainSchemaDeviceDriversBuilderBase : IBuildsDeviceDriversFromDomainSchema
    {

        #region Public Instance Properties

        /// <summary>
        /// Gets a value indicating whether this instance is ready to build Dante device drivers.
        /// </summary>
        public abstract bool IsReady { get; }

        #endregion Public Instance Properties

        #region Protected Instance Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainSchemaDeviceDriversBuilderBase"/> class.
        /// </summary>
        protected DomainSchemaDeviceDriversBuilderBase()
        {
        }

        #endregion Protected Instance Constructors

        #region Public Instance Events

        /// <summary>
        /// Occurs when the ready state of this instance changes.
        /// </summary>
        public abstract event EventHandler IsReadyChanged;

        #endregion Public Instance Events

        #region Explicit Interface Methods

        /// <summary>
        /// The base class does not build drivers itself; calling through the interface throws
        /// unless a derived class supplies its own implementation.
        /// </summary>
        bool IBuildsDeviceDriversFromDomainSchema.BuildDeviceDriverFromDomainSchema(NetHost hostDomain)
        {
            throw new NotSupportedException();
        }
        #endregion Explicit Interface Methods
    }
}
