/*
 * Chooses how the Dante network environment is configured, depending on whether the process counts
 * as running on a console. On a console it creates a readiness detector, lists the console-style
 * configuration first, and returns the detected primary and secondary adapter names once they are
 * known. It raises SpecificationBecameReady when the adapters become ready. Elsewhere it prefers
 * the Tempest configuration and reports a specification that is ready but null.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.IO;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Provides an implementation of the <see cref="IProvidesNicsSpecification"/> service that
    /// only provides a network interface specification for operation on the Console.
    /// </summary>
    internal sealed class ProvidesNicsSpecificationByOperatingMode : IProvidesNicsSpecification
    {
        /// <summary>
        /// Null when not on a console; GetSpecification returns before touching it in that case.
        /// </summary>
        private readonly ConsoleDanteNicsReadinessDetector consoleNicsReadinessDetector;

        public ProvidesNicsSpecificationByOperatingMode()
        {
            if (IsOnAConsole)
            {
                this.consoleNicsReadinessDetector = new ConsoleDanteNicsReadinessDetector();
                this.consoleNicsReadinessDetector.AdaptersBecameReady += this.OnAdaptersBecameReady;
            }
        }

        private static bool IsOnAConsole
        {
            // Because && binds tighter than ||, this is true on a real console, or on a pretended
            // one that also has embedded network hardware.
            get { return ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware; }
        }

        private static bool IsNotOnAConsole
        {
            get { return !IsOnAConsole; }
        }

        public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
        {
            get
            {
                // Development mode adds the override-file mode, placed first when off a console
                // and last when on one.
                if (IsNotOnAConsole)
                {
                    // This overrides the even more generic stuff below
                    if (ProcessUtil.IsInDevelopmentMode)
                        yield return ConfigurationMode.ConfigureDanteEnvFromOverrideFile;

                    yield return ConfigurationMode.ConfigureDanteEnvForTempest;
                }
                else if (IsOnAConsole)
                {
                    yield return ConfigurationMode.ConfigureDanteEnvForConsoleStyleNetworks;   // This is the default behavior

                    if (ProcessUtil.IsInDevelopmentMode)
                        yield return ConfigurationMode.ConfigureDanteEnvFromOverrideFile;
                }
            }
        }

        NicsSpecification IProvidesNicsSpecification.GetSpecification(out Boolean specificationIsReady)
        {
            // Off a console the result is reported as ready, yet the specification returned is
            // null.
            if (IsNotOnAConsole)
            {
                specificationIsReady = true;
                return null;
            }

            string primaryNicName;
            string secondaryNicName;
            // Until both adapter names are available, the caller gets not-ready and null and can
            // wait for SpecificationBecameReady.
            if (!this.consoleNicsReadinessDetector.GetNetworkAdapterNames(out primaryNicName, out secondaryNicName))
            {
                specificationIsReady = false;
                return null;
            }

            specificationIsReady = true;
            return new NicsSpecification
                   {
                       PrimaryInterfaceName = primaryNicName,
                       SecondaryInterfaceName = secondaryNicName
                   };
        }

        public event EventHandler SpecificationBecameReady;

        private void RaiseSpecificationBecameReady()
        {
            var handler = this.SpecificationBecameReady;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forwards the detector's adapter readiness as this provider's own readiness event.
        /// </summary>
        private void OnAdaptersBecameReady(object sender, EventArgs eventArgs)
        {
            this.RaiseSpecificationBecameReady();
        }
    }
}
