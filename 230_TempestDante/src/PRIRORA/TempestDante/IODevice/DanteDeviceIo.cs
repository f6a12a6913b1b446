using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Extends the DeviceIO class with behaviours and properties appropriate for Dante.
    /// </summary>
    public abstract class DanteDeviceIO : DeviceIO, IHostsAccessibleDeviceParameters
    {
        private Channel _routingChannel;
        private bool _deviceParametersReady;
        private List<DeviceParameter> _dependancyOrderedDeviceParameters;

        /// <summary>
        /// Initializes a new instance of the DanteDeviceIO class.
        /// </summary>
        protected DanteDeviceIO(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider.Io, domainsProvider.Components)
        {
            // The base constructor has already dereferenced domainsProvider by this point, so a
            // null argument fails there before this assert is reached.
            PriroraAssert.Assert(domainsProvider != null);
        }

        /// <summary>
        /// Gets the SeverityTraceSource for this DanteDeviceIO.
        /// </summary>
        public abstract SeverityTraceSource Trace { get; }

        /// <summary>
        /// Gets the prefix to use for parameter names.
        /// </summary>
        protected abstract string ParameterNamePrefix { get; }

        /// <summary>
        /// Gets the suffix to use for parameter names.
        /// </summary>
        protected virtual string ParameterNameSuffix => string.Empty;

        /// <inheritdoc />
        public virtual IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => null;

        public virtual IEnumerable<TDeviceParameter> GetDeviceParametersOfType<TDeviceParameter>() where TDeviceParameter : DeviceParameter => new List<TDeviceParameter>();

        /// <inheritdoc />
        public virtual void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            // Setting the flag raises DeviceParametersReadyChanged only on the first call, because
            // later calls leave the value unchanged.
            DeviceParametersReady = true;
        }

        /// <summary>
        /// Gets the Ownership DomainId that is associated with this Channel (or null if no Ownership DomainId is applicable).
        /// </summary>
        public virtual DomainId? OwnershipDomainId => null;

        /// <summary>
        /// Gets or sets the <see cref="Channel"/> that this DanteDeviceIO represents.
        /// </summary>
        public Channel RoutingChannel
        {
            get => _routingChannel;
            set => _routingChannel = value;
        }

        #region IHostsAccessibleDeviceParameters

        /// <summary>
        /// Parameters hosted here always report as writable.
        /// </summary>
        bool IHostsDeviceParameters.CanBeWrittenTo => true;

        Families IHostsDeviceParameters.Family => Families.PriroraDante;

        string IHostsDeviceParameters.ParameterNamePrefix => ParameterNamePrefix;

        string IHostsDeviceParameters.ParameterNameSuffix => ParameterNameSuffix;

        /// <summary>
        /// Gets and sets a flag indicating whether the device parameters are ready for this object.
        /// </summary>
        public bool DeviceParametersReady
        {
            get => _deviceParametersReady;
            set
            {
                // The event fires only on a real change, so repeated assignments of the same value
                // never notify listeners twice.
                if (value != _deviceParametersReady)
                {
                    _deviceParametersReady = value;
                    DeviceParametersReadyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Event raised when the DeviceParametersReady flag changes.
        /// </summary>
        public event EventHandler DeviceParametersReadyChanged;

        /// <summary>
        /// Gets a list of DeviceParameters whose order are based on any inherit dependancies that exist between DeviceParameters.
        /// </summary>
        public List<DeviceParameter> DependancyOrderedDeviceParameters
        {
            // Until a subclass supplies an ordered list, this falls back to a fresh copy of
            // DeviceParameters on every read, so edits to the returned list are lost.
            get => _dependancyOrderedDeviceParameters ?? DeviceParameters.ToList();
            protected set => _dependancyOrderedDeviceParameters = value;
        }

        void IHostsAccessibleDeviceParameters.PerformActionOnDeviceParameters(Action<DeviceParameter> action, Func<DeviceParameter, bool> caseFilter)
        {
            // Null entries are skipped before the filter runs, so caseFilter and action never
            // receive null.
            foreach (var deviceParameter in DependancyOrderedDeviceParameters.WhereNotNull().Where(caseFilter))
            {
                action(deviceParameter);
            }
        }

        #endregion
    }
}
