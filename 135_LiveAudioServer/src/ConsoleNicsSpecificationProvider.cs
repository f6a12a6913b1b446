/*
 * Supplies the network interface specification and the ordered list of configuration modes. Both
 * depend on whether the process uses console NICs (on a console, or pretending to be on one while
 * embedded network hardware is present) or host NICs. Only the console case creates a readiness
 * detector. Its AdaptersBecameReady event is relayed as SpecificationBecameReady, so callers can
 * ask again for a specification that was not ready before.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.IO;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal sealed class ConsoleNicsSpecificationProvider : IProvidesNicsSpecification
    {
        /// <summary>
        /// Null when host NICs are used; GetSpecification returns before touching it in that case.
        /// </summary>
        private readonly ConsoleDanteNicsReadinessDetector readinessDetector;

        public ConsoleNicsSpecificationProvider()
        {
            if( UsesConsoleNics )
            {
                readinessDetector = new ConsoleDanteNicsReadinessDetector();
                readinessDetector.AdaptersBecameReady += OnAdaptersBecameReady;
            }
        }

        private static bool UsesConsoleNics => ProcessUtil.IsOnAConsole || ( ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware );

        private static bool UsesHostNics => !UsesConsoleNics;

        /// <summary>
        /// Host NICs give Single, preceded by DualRedundant in development mode; console NICs give
        /// PrimarySecondary, followed by DualRedundant in development mode.
        /// </summary>
        public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
        {
            get
            {
                if( UsesHostNics )
                {
                    if( ProcessUtil.IsInDevelopmentMode )
                    {
                        yield return ConfigurationMode.DualRedundant;
                    }

                    yield return ConfigurationMode.Single;
                }
                else if( UsesConsoleNics )
                {
                    yield return ConfigurationMode.PrimarySecondary;

                    if( ProcessUtil.IsInDevelopmentMode )
                    {
                        yield return ConfigurationMode.DualRedundant;
                    }
                }
            }
        }

        /// <summary>
        /// Host NICs report ready with a null specification. Console NICs report not ready with
        /// null until the detector yields the adapter names, and then report ready with those names
        /// as primary and secondary.
        /// </summary>
        NicsSpecification IProvidesNicsSpecification.GetSpecification( out bool isReady )
        {
            if( UsesHostNics )
            {
                isReady = true;
                return null;
            }

            if( !readinessDetector.GetNetworkAdapterNames( out string primaryName, out string secondaryName ) )
            {
                isReady = false;
                return null;
            }

            isReady = true;

            return new NicsSpecification
            {
                PrimaryInterfaceName = primaryName,
                SecondaryInterfaceName = secondaryName
            };
        }

        public event System.EventHandler SpecificationBecameReady;

        private void RaiseSpecificationBecameReady()
        {
            SpecificationBecameReady?.Invoke( this, System.EventArgs.Empty );
        }

        private void OnAdaptersBecameReady( object sender, System.EventArgs e )
        {
            RaiseSpecificationBecameReady();
        }
    }
}
