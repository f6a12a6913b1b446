/*
 * Decides which network interfaces count as configured and publishes them through
 * ConfiguredInterfaces, raising ConfiguredInterfacesChanged each time that property is assigned.
 * At construction it picks a source: an injected specification provider, a specification read from
 * the config file, or CMM's current NIC selections. With no provider, the config file is tried
 * first and the current selections are the fallback. A provider whose specification is not ready
 * yet is watched through SpecificationBecameReady. The watch is dropped once the provider returns
 * a specification or reports ready with a blank one.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using NetworkInterfaceDescription = SolteRen.ConMon.ManagerInterface;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
    //Used by other classes in this assembly to get CMM's NIC config (or configured interfaces)
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesConfiguredInterfaces))]
    internal sealed class IconInfoBuilderType : IProvidesConfiguredInterfaces
    {
        private static readonly System.Diagnostics.TraceSource traceSource = SeverityTraces.SystemEventTrace;

        private readonly PRIRORA.DanteDotNet.Environment environment;

        /// <summary>
        /// MEF calls this private constructor. AllowDefault makes the provider arrive as null when
        /// nothing exports it, and that null selects the config-file path.
        /// </summary>
        [ImportingConstructor]
        private IconInfoBuilderType(EnvironmentAccessor environmentAccessor,
                                [Import(AllowDefault = true)] IProvidesNicsSpecification specificationProvider)
        {
            // This is set first because both the query builder and the command builder used by the
            // apply methods need the environment.
            this.environment = environmentAccessor.Environment;
            if ((specificationProvider == null))
            {
                if ((!TryApplyConfigFileSpecification()))
                    ApplyCurrentConMonManagerSelections();
                // Returning here skips provider attachment, so ConfiguresToSpecification stays
                // false on this path.
                return;
            }

            AttachSpecificationProvider(specificationProvider);
        }


        public PerNetworkResources<NetworkInterfaceDescription> ConfiguredInterfaces
        {
            get
            {
                return configuredInterfaces;
            }
            // The setter notifies even when the new value is null or unchanged, so a failed query
            // that assigns null still raises the event.
            private set
            {
                configuredInterfaces = value;
                OnConfiguredInterfacesChanged();
            }
        }
        private PerNetworkResources<NetworkInterfaceDescription> configuredInterfaces;

        public event EventHandler ConfiguredInterfacesChanged;

        private void OnConfiguredInterfacesChanged()
        {
            // Copying the handler to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler configuredInterfacesChangedEvent = this.ConfiguredInterfacesChanged;
            if ((configuredInterfacesChangedEvent != null))
                configuredInterfacesChangedEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// This becomes true as soon as a provider that does not ask for CMM's selections is
        /// attached. It stays true even if that provider's specification later turns out blank or
        /// fails to apply.
        /// </summary>
        public bool ConfiguresToSpecification
        {
            get
            {
                return configuresToSpecification;
            }
            private set
            {
                configuresToSpecification = value;
            }
        }
        private bool configuresToSpecification;

        private string ConfiguredInterfacesDescription
        {
            get
            {
                // This text is only used in trace messages, so an unset value reads as empty text.
                if ((ConfiguredInterfaces == null))
                    return string.Empty;
                return ConfiguredInterfaces.AsString(false, false, ",");
            }
        }

        private void ApplyCurrentConMonManagerSelections()
        {
            // The query builder is disposed right after use. Its result goes through the property
            // setter, so listeners are notified even when the result is null.
            using (PackageProviderBuilderType interfacesQuery = new PackageProviderBuilderType(environment, "CMM interfaces query"))
                ConfiguredInterfaces = interfacesQuery.UncheckContextAndClearCommand();

            if ((ConfiguredInterfaces == null))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TempestDante.NetworkConfig: failed to get CMM's current NIC selections.");
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: configured for use of CMM's current NIC selections ({0}).", ConfiguredInterfacesDescription);
        }

        private bool ApplySpecification(NicsSpecification specification)
        {
            // An invalid specification returns before ConfiguredInterfaces is assigned, so the
            // previous value stays and no change event is raised.
            if ((!specification.IsValid))
                return false;

            using (CommandQueueBuilderType interfacesCommand = new CommandQueueBuilderType(environment))
                ConfiguredInterfaces = interfacesCommand.DisableIconAndClearCommand(specification);

            return (ConfiguredInterfaces != null);
        }

        private void AttachSpecificationProvider(IProvidesNicsSpecification specificationProvider)
        {
            if (specificationProvider.UseCurrentConMonManagerSelections)
            {
                ApplyCurrentConMonManagerSelections();
                return;
            }

            ConfiguresToSpecification = true;

            // TryApplyProvidedSpecification removes this handler once it finishes. Subscribing
            // after it instead would leave the handler attached even when the first attempt
            // already succeeded.
            specificationProvider.SpecificationBecameReady += SpecificationBecameReady;
            TryApplyProvidedSpecification(specificationProvider);
        }

        private void TryApplyProvidedSpecification(IProvidesNicsSpecification specificationProvider)
        {
            bool specificationWasReady;

            // A null specification that is not ready means keep waiting. A null specification that
            // is ready means the provider supplied a blank one. A non-null specification is
            // applied.
            NicsSpecification nicsSpec = specificationProvider.GetSpecification(out specificationWasReady);
            if ((nicsSpec == null))
            {
                if ((!specificationWasReady))
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: NIC specification is not ready yet.");
                    return;
                }

                // Unsubscribing here stops later readiness events from repeating the
                // blank-specification handling.
                specificationProvider.SpecificationBecameReady -= SpecificationBecameReady;
                traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: blank NIC specification has been for provided.");

                if (specificationProvider.FallBackToConfigFile)
                    TryApplyConfigFileSpecification();
                return;
            }

            // The handler is removed before applying, so a failed apply is logged once and is not
            // retried on later events.
            specificationProvider.SpecificationBecameReady -= SpecificationBecameReady;

            if ((!ApplySpecification(nicsSpec)))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TempestDante.NetworkConfig: failed to apply provided NIC specification ({0}).", nicsSpec);
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: applied specified NIC configuration ({0}).", ConfiguredInterfacesDescription);
        }

        private bool TryApplyConfigFileSpecification()
        {
            NicsSpecification specFromConfigFile = TextFileSettingsBuilderType.RebuildOutline();

            if ((specFromConfigFile == null))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: failed to read NIC configuration from config file.");
                return false;
            }

            if ((!ApplySpecification(specFromConfigFile)))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "TempestDante.NetworkConfig: failed to apply NIC configuration specified by config file ({0}).", specFromConfigFile);
                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "TempestDante.NetworkConfig: applied NIC configuration specified by config file ({0}).", ConfiguredInterfacesDescription);
            return true;
        }


        void SpecificationBecameReady(object specificationProviderObject, EventArgs e)
        {
            // The sender must be the provider itself, or the cast throws InvalidCastException.
            IProvidesNicsSpecification specificationProvider = (IProvidesNicsSpecification)specificationProviderObject;
            TryApplyProvidedSpecification(specificationProvider);
        }
    }

}
