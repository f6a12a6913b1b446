namespace LiveAudioServer {
    using PRIRORA.AudioServer.IO;
    using PRIRORA.TempestDante.NetworkConfig;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Provides the Dante NICs specification once the console's Dante network adapters are ready.
    /// </summary>
    [Export(typeof(IProvidesNicsSpecification)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConsoleNicsSpecificationProvider : IProvidesNicsSpecification {
        private readonly ConsoleDanteNicsReadinessDetector readinessDetector;

        [ImportingConstructor]
        private ConsoleNicsSpecificationProvider() {
            // Without console NICs no detector is created; every member that uses it first checks
            // UsesNoConsoleNics.
            if (ConsoleNicsSpecificationProvider.UsesConsoleNics) {
                this.readinessDetector = new ConsoleDanteNicsReadinessDetector();
                this.readinessDetector.AdaptersBecameReady += this.OnAdaptersBecameReady;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads IsOnAConsole || (PretendOnAConsole
        /// &amp;&amp; HasEmbeddedNetworkHardware).
        /// </summary>
        private static bool UsesConsoleNics => ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware;

        private static bool UsesNoConsoleNics => !ConsoleNicsSpecificationProvider.UsesConsoleNics;

        /// <summary>
        ///     Gets the configuration modes that are supported in the order of their preference.
        /// </summary>
        public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder {
            get {
                // Off a console only link-local addressing is offered.
                if (ConsoleNicsSpecificationProvider.UsesNoConsoleNics) {
                    yield return ConfigurationMode.LinkLocalOnly;
                    yield break;
                }

                if (ConsoleNicsSpecificationProvider.UsesConsoleNics) {
                    // In development mode Automatic is preferred ahead of static IP; otherwise
                    // static IP is the only mode offered.
                    if (ProcessUtil.IsInDevelopmentMode) yield return ConfigurationMode.Automatic;

                    yield return ConfigurationMode.TransmittingStaticIp;
                }
            }
        }

        /// <summary>
        ///     Gets the NICs specification needed to configure Dante in the Automatic or StaticIp configuration modes.
        /// </summary>
        NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool isReady) {
            // Ready with a null specification means no NICs need configuring, which is different
            // from being not yet ready.
            if (ConsoleNicsSpecificationProvider.UsesNoConsoleNics) {
                isReady = true;
                return null;
            }

            string primaryName, secondaryName;
            // While the adapters are not ready, callers get isReady false and should wait for
            // SpecificationBecameReady.
            if (!this.readinessDetector.GetNetworkAdapterNames(out primaryName, out secondaryName)) {
                isReady = false;

                return null;
            }

            isReady = true;
            return new NicsSpecification { PrimaryInterfaceName = primaryName, SecondaryInterfaceName = secondaryName };
        }

        /// <summary>
        ///     Occurs when the network adapters and IP address have been determined and the transmit specification is ready.
        /// </summary>
        public event EventHandler SpecificationBecameReady;

        private void OnSpecificationBecameReady() {
            // Copying the handler to a local keeps an unsubscribe between the check and the call
            // from causing a null call.
            var handler = this.SpecificationBecameReady;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }

        private void OnAdaptersBecameReady(object sender, EventArgs e) {
            this.OnSpecificationBecameReady();
        }
    }
}
