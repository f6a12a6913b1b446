/*
 * Single shared family controller for MADI carried over Blacklight ports, with eight MADI ports in
 * each range. Range names are the invariant-culture strings of every regular for per-card
 * regularity. Range drivers come from the primary port driver of each range index at main rank,
 * and backup-rank drivers are appended when redundant DSP is supported. Each driver is named by
 * its position. Range controllers come from the global Blacklight controller's primary port
 * controllers. FinishInit notifies the main-rank drivers only after the base class has finished.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using Blacklight.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using Options;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Exported under its own type and as GlobalController. The shared policy makes both imports
    /// resolve to one instance.
    /// </summary>
    [Export]
    [Export(typeof (GlobalController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class GlobalMadiOnBlacklightController : BulkIOFamilyController
    {
        private readonly GlobalBlacklightController m_blacklightController;

        /// <summary>
        /// The constructor is private, so the composition container is the only creator.
        /// </summary>
        [ImportingConstructor]
        private GlobalMadiOnBlacklightController(BlacklightIOProvider ioProvider,
                                                 GlobalBlacklightController blacklightController)
            : base(ioProvider.MadiIoRange, SubHostLookup.Instance)
        {
            m_blacklightController = blacklightController;
        }

        public override IEnumerable<string> RangeNames
        {
            get { return AssignerRegularityHelper.AllRegulars(Regularity).Select(regular => regular.ToString(CultureInfo.InvariantCulture)); }
        }

        public override IEnumerable<string> GlobalPortNames
        {
            get { return NumericalPortNames; }
        }

        public override int NumMadiPortsPerRange
        {
            // Eight ports per range matches the slices of eight that ClientConverter clears per
            // port.
            get { return 8; }
        }

        protected override AssignerRegularity Regularity
        {
            get { return AssignerRegularity.PerBlacklightCard; }
        }

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            var madiPortRangeDrivers = new List<MadiPortRangeDriver>();

            // Names are assigned as a side effect while AddRange enumerates the query. Zip stops
            // at the shorter sequence, so with three drivers and two names only two drivers are
            // added.
            madiPortRangeDrivers.AddRange(
                GetPortDriverEnumerable(RedundancyRank.Main)
                    .Select(primaryblacklightPortDriver => primaryblacklightPortDriver.MadiOnBlacklight)
                    .Zip(RangeNames, (madiOnBlacklightDriver, name) =>
                      {
                          madiOnBlacklightDriver.Name = name;
                          return madiOnBlacklightDriver;
                      })
                );

            if (Options.Options.SupportsRedundantDsp)
            {
                // Backup drivers are zipped with the same name list, so the first backup driver
                // gets the same name as the first main driver.
                madiPortRangeDrivers.AddRange(
                    GetPortDriverEnumerable(RedundancyRank.Backup)
                        .Select(primaryBlacklightPortDriver => primaryBlacklightPortDriver.MadiOnBlacklight)
                        .Zip(RangeNames, (madiOnBlacklightDriver, name) =>
                          {
                              madiOnBlacklightDriver.Name = name;
                              return madiOnBlacklightDriver;
                          })
                    );
            }

            return madiPortRangeDrivers.ToArray();
        }

        protected override void FinishInit()
        {
            base.FinishInit();
            // Only main-rank drivers receive HandleFinishInitComplete; backup-rank drivers are not
            // called here.
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in GetPortDriverEnumerable(RedundancyRank.Main))
            {
                primaryBlacklightPortDriver.HandleFinishInitComplete();
            }
        }

        private IEnumerable<PrimaryBlacklightPortDriver> GetPortDriverEnumerable(RedundancyRank dspCoreRedundancyRank)
        {
            // Each range index is looked up in the registry for the given rank. Cast throws if the
            // registry returns a driver that is not a PrimaryBlacklightPortDriver.
            return RangeIndices.ToArray().Select(tuple => BlacklightPortDriversRegistry.GetPortByGlobalIndex(dspCoreRedundancyRank, tuple)).Cast<PrimaryBlacklightPortDriver>();
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            // OfType drops secondary port controllers, and the result follows the order of
            // BlacklightPortControllers.
            return m_blacklightController.BlacklightPortControllers.OfType<PrimaryBlacklightPortController>().Select(deviceService => deviceService.MadiOnBlacklightController).ToArray();
        }
    }
}
