/*
 * Supplies the network interface specification for Dante. On a console, or when pretending to be
 * one with embedded network hardware, it creates a readiness detector and re-raises its
 * AdaptersBecameReady as SpecificationBecameReady. GetSpecification then asks the detector for the
 * primary and secondary adapter names. Off a console there is no detector, the specification is
 * null, and configuration modes are offered only in development mode.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.IO;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.TempestUtils;

namespace LiveAudioServer
{
    internal sealed class DirectoryTypeEditorSerializer : IProvidesNicsSpecification
    {
        /// <summary>
        /// Null unless GenerateAssembly was true at construction; GetSpecification returns before
        /// touching it whenever DisconnectPage holds.
        /// </summary>
        private readonly ConsoleDanteNicsReadinessDetector _detector;

        public DirectoryTypeEditorSerializer()
        {
            if (GenerateAssembly)
            {
                _detector = new ConsoleDanteNicsReadinessDetector();
                _detector.AdaptersBecameReady += ConnectDatabase;
            }
        }

        /// <summary>
        /// Pretending to be on a console is not enough by itself; embedded network hardware must
        /// also be present.
        /// </summary>
        private static bool GenerateAssembly
        {
            get { return ProcessUtil.IsOnAConsole || (ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware); }
        }

        private static bool DisconnectPage
        {
            get { return !GenerateAssembly; }
        }

        /// <summary>
        /// Off a console this yields Fast then Slow in development mode and nothing otherwise; on a
        /// console it yields Default, followed by Fast in development mode.
        /// </summary>
        public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder
        {
            get
            {
                if (DisconnectPage)
                {
                    if (PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode)
                    {
                        yield return ConfigurationMode.Fast;
                        yield return ConfigurationMode.Slow;
                    }
                    yield break;
                }

                if (GenerateAssembly)
                {
                    yield return ConfigurationMode.Default;

                    if (PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode)
                    {
                        yield return ConfigurationMode.Fast;
                    }
                }
            }
        }

        /// <summary>
        /// Three outcomes: off a console, null with ownsNetworks true; on a console with adapter
        /// names not yet known, null with false; otherwise both names with true.
        /// </summary>
        NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool ownsNetworks)
        {
            if (DisconnectPage)
            {
                ownsNetworks = true;
                return null;
            }

            string primaryNetworkAdapterFriendlyName;
            string secondaryNetworkAdapterFriendlyName;
            if (!_detector.GetNetworkAdapterNames(out primaryNetworkAdapterFriendlyName,
                out secondaryNetworkAdapterFriendlyName))
            {
                ownsNetworks = false;
                return null;
            }

            ownsNetworks = true;
            return new NicsSpecification
            {
                PrimaryInterfaceName = primaryNetworkAdapterFriendlyName,
                SecondaryInterfaceName = secondaryNetworkAdapterFriendlyName
            };
        }

        public event EventHandler SpecificationBecameReady;

        private void ViewServer()
        {
            // Copying the handler first prevents a concurrent unsubscribe between the check and
            // the call from leaving it null.
            var local = SpecificationBecameReady;
            if (local != null)
                local(this, EventArgs.Empty);
        }

        private void ConnectDatabase(object sender, EventArgs e)
        {
            ViewServer();
        }
    }
}
