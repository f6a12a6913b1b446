/*
 * Keeps the Blacklight bridge resource usage reports current for each primary port driver. The
 * constructor hands FormatXmlFile to the drivers manager. FormatXmlFile subscribes each driver's
 * port mode change to ExtractDialog and reports its usage. ExtractDialog then refreshes only the
 * port whose mode changed, and BatchBuildCommand, called by ToolboxService, refreshes all ports.
 */
namespace Blacklight.Bridge
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Updates resources as available as port driver is configured.
    /// </summary>
    [Export]
    internal class SelectionDesigner : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager outputCollection;
        private readonly BlacklightBridgeResourcesUsageReportersProvider previousLine;

        /// <summary>
        /// MEF can call this private constructor, so instances come only from composition.
        /// </summary>
        [ImportingConstructor]
        private SelectionDesigner(
            BlacklightPortDriversManager outputCollection,
            BlacklightBridgeResourcesUsageReportersProvider childWrapper)
        {
            this.outputCollection = outputCollection;
            this.previousLine = childWrapper;

            // FormatXmlFile is registered as the built-drivers handler because it needs
            // AllPrimaryBlacklightPortDrivers filled to subscribe and report.
            this.outputCollection.AddPortDriversBuiltHandlerOrCall(FormatXmlFile);
        }

        internal void BatchBuildCommand()
        {
            foreach (var driver in this.outputCollection.AllPrimaryBlacklightPortDrivers)
            {
                this.previousLine.UpdateReporterUsage(driver);
            }
        }

        private void FormatXmlFile(object outputCollection, EventArgs childWrapper)
        {
            foreach (var driver in this.outputCollection.AllPrimaryBlacklightPortDrivers)
            {
                driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += ExtractDialog;

                this.previousLine.UpdateReporterUsage(driver);
            }
        }

        private void ExtractDialog(object outputCollection, EventArgs childWrapper)
        {
            // Only BlacklightPortModeEventArgs carry the port number needed to find the driver;
            // other arguments are ignored.
            if (!(childWrapper is BlacklightPortModeEventArgs blEventArgs))
            {
                return;
            }

            // ToIndex converts the event's port number into the IndexInRange form, so the changed
            // port's driver can be matched; if nothing matches, no update is made.
            PrimaryBlacklightPortDriver blDriver =
                this.outputCollection.AllPrimaryBlacklightPortDrivers
                    .FirstOrDefault(driver => driver.IndexInRange ==
                        AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, blEventArgs.PortNumber));
            if (blDriver != null)
            {
                this.previousLine.UpdateReporterUsage(blDriver);
            }
        }
    }
}
