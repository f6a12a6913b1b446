/*
 * Registers with MEF one shared bridge init component that adds nothing to the sample rate handler
 * base. Its constructor takes the node builder, detected configuration, reporter provider and
 * console sample rate status from composition and passes them to the base in that order.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class FunctionDesigner : DeviceSampleRateHandler, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Private, so only MEF, which can call non-public importing constructors, creates the
        /// shared instance.
        /// </summary>
        [ImportingConstructor]
        private FunctionDesigner(StreamingNodeBuilder nodeBuilder, ConfiguredBlacklightBridgeDetector config,
            BlacklightBridgeResourcesUsageReportersProvider resourcesUsageReportersProvider,
            ConsoleSampleRateStatus sampleRateStatus) :
                base(nodeBuilder, config, resourcesUsageReportersProvider, sampleRateStatus)
        {
        }
    }
}
