using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
	
    /// \brief Base class for a port's optional auto-detected device handling.
    /// \details When an \ref IBlacklightPort autdetects an additional device
    /// this class is used to detect and operate additional hardware. The name of this class
    /// is fairly deceptive because it also communicates configuration to the auto-detected hardware.
    /// \see MadiOnBlacklightDriver
    internal abstract class FormProvider : DisposableObject
    {
        /// <summary>
        /// Handlers are built only through OptionsFactory.BuildMemory.
        /// </summary>
        protected FormProvider()        {        }

        /// \brief Create madi ports on the auto-detected object as required by this device
        /// \param madiConnectors Connectors for the ports to create.
        public abstract void OpenDomainAndClonePane(IEnumerable<PRIRORA.BulkIO.MadiConnector> madiConnectors);
    }

    internal static class OptionsFactory
    {
        /// \brief Build a handler for an optional auto-detected device.
        public static FormProvider BuildMemory(PRIRORA.BulkIO.TdmScheme tdmScheme, int portIndex, PRIRORA.IODevice.SampleRateStatus sampleRateStatus)
        {
            // The option picks between two families of handler. With the option on, SingleTdm and
            // DualTdm each get a handler and any other scheme throws. With it off, SingleTdm gets
            // no handler.
            if (Options.Options.CanLockToMadiOverBlacklight)
            {
                switch (tdmScheme)
                {
                    case PRIRORA.BulkIO.TdmScheme.SingleTdm:
                        return new StreamInvoker();

                    case PRIRORA.BulkIO.TdmScheme.DualTdm:
                        // An unknown sample rate is passed as 0, since GetValueOrDefault is used.
                        return new RegistryContext(sampleRateStatus.SampleRate.GetValueOrDefault());

                    default:
                        throw new System.ArgumentException("Unexpected TdmScheme.");
                }
            }
            else
            {
                // A null return means no optional-device handler is needed; callers must allow for
                // null.
                if (tdmScheme == PRIRORA.BulkIO.TdmScheme.SingleTdm)
                    return null;
                // Every scheme other than SingleTdm reaches here when the option is off, including
                // values that would throw when it is on.
                return new PathDictionary(portIndex, sampleRateStatus.SampleRate.GetValueOrDefault());
            }
        }

    }

    /// \brief Handler for a \ref BlacklightPort with a twin device attached.
    /// 
    /// All Madi ports are configured as duplicated, made active and the I/O is made available.
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class TwinDeviceHandler : IHandlesBlacklightDeviceType
    {
        public PRIRORA.NetworkTypes.IODevice.BlacklightDeviceType HandledDeviceType { get { return PRIRORA.NetworkTypes.IODevice.BlacklightDeviceType.TwinDevice; } }


        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);
            ConfigurePorts(blacklightPortDriver);
        }

        /// <summary>
        /// Every MADI port, primary and secondary alike, is set to Duplicated and made active. No
        /// port stays passive with a twin device.
        /// </summary>
        private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            // Setup ports
            foreach (MadiPortDriver madiPortDriver in madiOnBlacklight.MadiPorts)
            {
                madiPortDriver.ConfigureRedundancy(PRIRORA.NetworkTypes.IODevice.RedundancyScheme.Duplicated, true, true);
                madiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
            }

            // I/O is opened only after all ports are set up.
            madiOnBlacklight.MakeIoAvailable();
        }

    }

}
