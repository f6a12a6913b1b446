/*
 * Adds device-parameter hosting to a Dante device driver. It builds a RenraTro ConMon host and
 * messaging gateway. It builds parameters for the IOs of every sub-host except Temperature, Fan
 * and Psu, and exposes the resulting parameters for filtered iteration in dependency order.
 * BuildDeviceParameters first sets DeviceParametersReady, which raises
 * DeviceParametersReadyChanged once, and then defers to the base builder. Subclasses can supply a
 * local ownership parameter, a parameter name prefix and suffix, and a dependency-ordered
 * parameter list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.WelveZo.Device;
using PRIRORA.SolraLor.AllowedDevices;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.WelveZo;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.DanteDotNet;

namespace PRIRORA.TempestDante.IODevice
{
    public abstract class PriroraDanteDeviceDriver : DanteDeviceDriver, IHostsAccessibleDeviceParameters
    {
        bool m_deviceParametersReady;
        EventHandler m_deviceParametersReadyChanged;
        List<DeviceParameter> m_dependancyOrderedParameters;

        protected PriroraDanteDeviceDriver(
            IHostsDevices host,
            ushort indexOnHost
            ) : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }

        public override void BuildConMonDeviceHost()
        {
            // The host is given this driver and replaces any host built by an earlier call.
            ConMonDeviceHost = new RenraTroDeviceHost(this);
        }

        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
        {
            // The gateway is looked up by type in the environment's services rather than
            // constructed here.
            return environment.Services.Get<RenraTroMessagingGateway>();
        }

        /// <summary>
        /// Defaults to null. BuildIOParameters passes this value to every DanteDeviceIO it builds,
        /// so a subclass overrides it to give those IOs an ownership parameter.
        /// </summary>
        protected virtual LocalOwnershipStateDeviceParameter LocalOwnershipParameter
        {
            get { return null; }
        }

        protected override void BuildDeviceParameters()
        {
            // The flag is set before base.BuildDeviceParameters runs, so
            // DeviceParametersReadyChanged handlers execute before the base build. A second call
            // raises nothing because the value is already true.
            DeviceParametersReady = true;
            base.BuildDeviceParameters();
        }

        protected override void BuildIOParameters()
        {
            // IOs on these three sub-hosts are left out of the parameter build below.
            SubHostId[] checkedSubHosts = { SubHostId.Temperature, SubHostId.Fan, SubHostId.Psu };
            // For each remaining SubHostId, this takes the IO collection if one exists, joins its
            // inputs and then its outputs, and keeps only DanteDeviceIO instances before building
            // their parameters. For example, if only Audio and Gpi have collections, only their
            // IOs are built.
            Enum
                .GetValues(typeof(SubHostId))
                .Cast<SubHostId>()
                .Where(subHostId => !checkedSubHosts.Contains(subHostId))
                .ToArray()
                .Select(GetDeviceIOCollection)
                .WhereNotNull()
                .SelectMany(collection => collection.Inputs.Concat(collection.Outputs))
                .OfType<DanteDeviceIO>()
                .ForEach((deviceIO, index) => deviceIO.BuildParameters(LocalOwnershipParameter));

            base.BuildIOParameters();
        }

        bool IHostsDeviceParameters.CanBeWrittenTo
        {
            get { return true; }
        }

        Families IHostsDeviceParameters.Family
        {
            get { return Families.PriroraDante; }
        }

        public virtual string ParameterNamePrefix
        {
            get { return string.Empty; }
        }

        public virtual string ParameterNameSuffix
        {
            get { return string.Empty; }
        }

        public bool DeviceParametersReady
        {
            get { return m_deviceParametersReady; }
            set
            {
                // Only a real change raises the event, so setting the same value twice notifies
                // once.
                if (value != m_deviceParametersReady)
                {
                    m_deviceParametersReady = value;
                    m_deviceParametersReadyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler DeviceParametersReadyChanged
        {
            add { m_deviceParametersReadyChanged += value; }
            remove { m_deviceParametersReadyChanged -= value; }
        }

        public List<DeviceParameter> DependancyOrderedParameters
        {
            // Until a subclass assigns an order, each read returns a new list copied from
            // Parameters in their existing order. After assignment, the same stored list is
            // returned every time.
            get { return m_dependancyOrderedParameters ?? Parameters.ToList(); }
            protected set { m_dependancyOrderedParameters = value; }
        }

        #region IHostsAccessibleDeviceParameters Members

        void IHostsAccessibleDeviceParameters.PerformActionOnDeviceParameters(
            Action<DeviceParameter> action,
            Func<DeviceParameter, bool> predicate
            )
        {
            // Null entries are dropped before the predicate sees them, so predicates need not
            // handle null, and the action runs in list order.
            foreach (var parameter in DependancyOrderedParameters.WhereNotNull().Where(predicate))
            {
                action(parameter);
            }
        }
        #endregion
    }
}
