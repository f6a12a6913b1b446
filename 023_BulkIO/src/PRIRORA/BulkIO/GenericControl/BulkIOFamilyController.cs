/*
 * Drives one MADI IO range that is split into sub-ranges of NumMadiPortsPerRange connectors, each
 * with its own range controller. InitControl runs BeginInitControl and then FinishInit.
 * BeginInitControl takes drivers from the subclass, builds and initialises a controller per range,
 * integrates every port into the environment under the current sub-host, numbers the primary
 * ports, registers the drivers, names the ports and hands main DSP primary port drivers to the
 * imported configurers. Snapshot, data-changed and connection-status members fan out over
 * MadiPortRangeControllers, which stays null until BeginInitControl has run. Range sample-rate
 * changes are re-raised and trigger renaming.
 */
using BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace PRIRORA.BulkIO.GenericControl
{
    // Functionality for BulkIO control of a family of MADI Ranges described by the same range configuration (i.e. IO150 and all IO247s).
    public abstract class BulkIOFamilyController : GlobalController, ISnapshotable<CardConfiguration[]>, IHasMutableData, ISetsConnectionStatus<int>
    {
        /// <summary>
        /// Injected environment that every MADI port driver is integrated into during
        /// initialisation.
        /// </summary>
        [Import]
        private IEnvironment environment;

        /// <summary>
        /// Shared exported part that collects every imported IConfiguresImportedControllers and
        /// forwards the same driver array to each of them in turn.
        /// </summary>
        [Export, PartCreationPolicy(CreationPolicy.Shared)]
        private class ImportedControllersConfigurator : InitComponentImporter<IConfiguresImportedControllers>
        {
            public void Configure(MainDspCorePrimaryMadiPortDriver[] primaryPortDrivers)
            {
                foreach (IConfiguresImportedControllers configurer in Components)
                    configurer.ConfigureImportedControllers(primaryPortDrivers);
            }
        }
        [Import]
        private ImportedControllersConfigurator importedControllersConfigurator;

        /// <summary>
        /// Resolves the sub-host for the current Regularity each time SubHost is read.
        /// </summary>
        private ILooksUpSubHost subHostLookup;
        /// <summary>
        /// The whole IO range; its connectors are split into sub-ranges and its connected IO count
        /// per connector drives the port names.
        /// </summary>
        private readonly MadiIoRange madiIoRange;

        /// <summary>
        /// The range's sample-rate event is subscribed here, before InitControl; a change
        /// arriving before init leaves the port names to BeginInitControl.
        /// </summary>
        protected BulkIOFamilyController (
            MadiIoRange madiIoRange,
            ILooksUpSubHost subHostLookup)
        {
            PriroraAssert.Assert(madiIoRange != null, "madiIoRange is null.");
            PriroraAssert.Assert(subHostLookup != null, "subHostLookup is null.");

            this.madiIoRange = madiIoRange;
            this.madiIoRange.SampleRateStatus.SampleRateChanged += this.HandleRangeSampleRateChanged;
            this.subHostLookup = subHostLookup;
        }

        /// <summary>
        /// Used by LoadSnapshot to report configurations it skips or fails to load.
        /// </summary>
        public static SeverityTraceSource Trace = new SeverityTraceSource(
            "BulkIO.BulkIOFamilyController");

        // I'm deliberately not caching this, because the new source might
        // arrive late in the session
        protected SubHost SubHost
        {
            get { return this.subHostLookup.LookupSubHost(Regularity); }
        }

        /// <summary>
        /// Number of connectors in each sub-range; it is the divisor in RangeIndices, so a value of
        /// zero there throws DivideByZeroException.
        /// </summary>
        public abstract int NumMadiPortsPerRange { get; }
        protected abstract MadiPortRangeDriver[] GetMadiPortRangeDrivers ();
        protected abstract MadiPortRangeController[] GetMadiPortRangeControllers (
            MadiPortRangeDriver[] madiPortRangeDrivers);

        protected abstract AssignerRegularity Regularity { get; }

        // For example, for an IO150, this might be:
        // 1 to 75
        // 76 to 150
        public virtual IEnumerable<string> GlobalPortNames => IORangePortNames;

        /// <summary>
        /// Treats each regular as 1-based, turns it into a 0-based range index and lists that
        /// range's port numbers as invariant-culture text; with 2 ports per range, regular 1 gives
        /// "1","2" and regular 2 gives "3","4".
        /// </summary>
        public IEnumerable<string> NumericalPortNames => AssignerRegularityHelper.AllRegulars(Regularity)
            .Select(regular => regular - 1)
            .SelectMany(GetPortNumbersInRange)
            .Select(portNumber => portNumber.ToString(CultureInfo.InvariantCulture));

        public IEnumerable<string> IORangePortNames
        {
            get
            {
                // The formatter starts with a count of zero, so the count is copied from the range
                // before the names are formatted.
                PortRangeNameFormatter formatter = new PortRangeNameFormatter();
                formatter.ioCountPerConnector = this.madiIoRange.ConnectedIOCountPerConnector;
                // Regular r starts at (r-1)*count+1; with 75 IOs per connector, regular 2 gives
                // first port 76 and then "76 to 150".
                return AssignerRegularityHelper.AllRegulars(Regularity).Select(formatter.GetFirstPortNumber).Select(formatter.FormatRange);
            }
        }

        // Name of each IO range within the controller (may be empty).
        // For example, for an IO150, this might be:
        // .1
        // .2
        public virtual IEnumerable<string> RangeNames => Enumerable.Repeat(string.Empty, RangeIndices.Count());

        public IEnumerable<int> RangeIndices
        {
            get
            {
                // Integer division drops a partial range, e.g. 5 connectors with 2 per range give
                // 2 ranges, and the fifth connector belongs to none.
                int rangeCount = this.madiIoRange.MadiConnectors.Count() / NumMadiPortsPerRange;
                return Enumerable.Range(0, rangeCount);
            }
        }

        protected IEnumerable<MadiConnector> GetMadiConnectors (int rangeIndex)
        {
            // Range index k covers connectors k*N to k*N+N-1; an index past the end returns an
            // empty sequence.
            return this.madiIoRange.MadiConnectors.Skip(rangeIndex * NumMadiPortsPerRange).Take(NumMadiPortsPerRange);
        }

        /// <summary>
        /// Assigned only in BeginInitControl; members that dereference it need initialisation to
        /// have run.
        /// </summary>
        public MadiPortRangeController[] MadiPortRangeControllers { get; private set; }

        private void ConfigureImportedControllers ()
        {
            // Only port controllers whose PortDriver is a
            // MainDspCorePrimaryMadiPortDriver are passed on; others are filtered out by type.
            this.importedControllersConfigurator.Configure(
                this.MadiPortRangeControllers.SelectMany(rangeController => rangeController.PrimaryMadiPortControllers)
                    .Select(portController => portController.PortDriver).OfType<MainDspCorePrimaryMadiPortDriver>()
                    .ToArray());
        }

        private void HandleRangeSampleRateChanged (object sender, SampleRateEventArgs e)
        {
            // Forwards to the virtual handler so subclasses can override how a rate change is
            // handled.
            HandleIORangeSampleRateChanged(e.SampleRate);
        }

        protected virtual void HandleIORangeSampleRateChanged (SampleRate sampleRate)
        {
            // Subscribers are notified first; the port names are refreshed afterwards.
            this.OnSampleRateChanged(new SampleRateEventArgs(sampleRate));
            this.UpdatePortNamesWithinRange();
        }

        private void UpdatePortNamesWithinRange ()
        {
            // A rate change that arrives before initialisation leaves naming to BeginInitControl.
            if (this.MadiPortRangeControllers == null)
                return;
            // Pairs primary port drivers, in range-controller order, with GlobalPortNames by
            // position; Zip stops at the shorter sequence, so drivers beyond the last name keep
            // their current name. The names are recomputed on each call from the range's current
            // IO count per connector.
            var portNames = this.MadiPortRangeControllers.SelectMany(rangeController => rangeController.MadiPortRangeDriver.PrimaryMadiPortDrivers)
                .Zip(this.GlobalPortNames, (portDriver, portName) => new PortNamePair<PrimaryMadiPortDriver,string>(portDriver, portName));
            foreach (var pair in portNames)
                pair.port.NameWithinRange = pair.name;
        }

        // Set the MADI port's 'AssociateWithHost' flag in accordance with the given value.
        public void ConfigureAssociationsBetweenPortsAndHostRanges (
            bool associatePortsWithHostRange,
            bool associatePortsWithHostIndex = false,
            bool associateWithGroup = false)
        {
            // Requires initialisation, because it reads MadiPortRangeControllers.
            MadiPortRangeDriver[] rangeDrivers = (this.MadiPortRangeControllers.Select(rangeController => rangeController.MadiPortRangeDriver)).ToArray();
            if (associatePortsWithHostIndex)
            {
                // Each range driver takes the RangeNames entry at the same position; by default
                // every entry is an empty string.
                var rangeNames = rangeDrivers.Zip(RangeNames, (rangeDriver, rangeName) => new RangeNamePair<MadiPortRangeDriver,string>(rangeDriver, rangeName));
                foreach (var pair in rangeNames)
                    pair.portRange.Name = pair.newName;
            }
            else
            {
                // Without host-index association, every range name is cleared to empty.
                foreach (MadiPortRangeDriver madiPortRangeDriver in rangeDrivers)
                    madiPortRangeDriver.Name = string.Empty;
            }
            
            // Both flags are applied to every primary port of every range, whichever naming branch
            // ran.
            foreach (PrimaryMadiPortDriver primaryMadiPortDriver in rangeDrivers.SelectMany(rangeDriver => rangeDriver.PrimaryMadiPortDrivers))
            {
                primaryMadiPortDriver.AssociateWithHost = associatePortsWithHostRange;
                primaryMadiPortDriver.AssociateWithGroup = associateWithGroup;
            }
        }

        /// <summary>
        /// Hook run after all ranges are cleared; an override that does not call the base skips the
        /// ClearedSnapshotData event.
        /// </summary>
        protected virtual void HandleClearedSnapshotData ()
        {
            this.OnClearedSnapshotData();
        }

        #region IMutableSnapshotable implementation

        // Enable or disable all ports in the specified range
        public void SetConnectionStatus (int id,
            bool status)
        {
            // The id is a position in MadiPortRangeControllers, so valid values are 0 to Length-1.
            if (id < 0 || id >= this.MadiPortRangeControllers.Length)
                throw new ArgumentOutOfRangeException("id", "Provided index does not correspond to any port range");

            MadiPortRangeDriver madiPortRange = this.MadiPortRangeControllers[id].MadiPortRangeDriver;
            PriroraAssert.Assert(madiPortRange != null, "madiPortRange != null");

            // Sets IsFitted on the chosen range driver; this property is what enables or disables
            // its ports.
            madiPortRange.IsFitted = status;
        }

        public bool DataChanged
        {
            // True when at least one range reports changes; with no ranges it is false.
            get { return this.MadiPortRangeControllers.Any(rangeController => rangeController.DataChanged); }
        }

        public void ResetDataChanged ()
        {
            foreach (MadiPortRangeController madiPortRange in this.MadiPortRangeControllers)
                madiPortRange.ResetDataChanged();
        }

        public CardConfiguration[] CurrentSnapshot
        {
            // One configuration per range controller, in controller order.
            get { return this.MadiPortRangeControllers.Select(rangeController => rangeController.CurrentSnapshot).ToArray(); }
        }

        public bool LoadSnapshot (CardConfiguration[] snapshot)
        {
            foreach (CardConfiguration cardConfiguration in snapshot)
            {
                PriroraAssert.Assert(cardConfiguration != null, "cardConfiguration != null");

                // Each configuration is routed by its own Index, not by its position in the array.
                int index = cardConfiguration.Index;
                if (index >= this.MadiPortRangeControllers.Length)
                {
                    // Configurations for indices past the last controller are logged and skipped,
                    // so the other entries still load.
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "Got configuration for out of range index {0}", index);
                    continue;
                }

                try
                {
                    MadiPortRangeControllers[index].LoadSnapshot(cardConfiguration);
                }
                catch (ArgumentException e)
                {
                    // An ArgumentException from one sub-range is logged and the loop continues;
                    // other exception types propagate. Every path that returns gives true.
                    Trace.TraceEvent(
                        TraceEventType.Error, 0,
                        "Failed to load configuration for sub-range {0}: {1}", index, e);
                }
            }

            return true;
        }

        public void ClearSnapshotableData ()
        {
            foreach (MadiPortRangeController madiPortRangeController in this.MadiPortRangeControllers)
            {
                madiPortRangeController.ClearSnapshotableData();
            }

            // Subscribers are notified only after every range has been cleared.
            this.HandleClearedSnapshotData();
        }

        #endregion

        public override void InitControl ()
        {
            // The base runs first, then the two init phases in order, so subclasses can override
            // either phase.
            base.InitControl();

            this.BeginInitControl();
            this.FinishInit();
        }

        protected virtual void BeginInitControl ()
        {
            // The drivers come from the subclass and are passed back to build the controllers, so
            // each controller wraps one of these drivers.
            MadiPortRangeDriver[] madiPortRangeDrivers = this.GetMadiPortRangeDrivers();
            this.MadiPortRangeControllers = this.GetMadiPortRangeControllers(madiPortRangeDrivers);

            foreach (MadiPortRangeController madiPortRangeController in this.MadiPortRangeControllers)
                madiPortRangeController.InitControl();

            // The sub-host is looked up once here, so port integration and driver registration use
            // the same instance.
            SubHost subHost = SubHost;
            this.IntegratePortsIntoEnvironment(subHost);
            // Indices run continuously across ranges in driver order, e.g. two ranges of two
            // primary ports give 0, 1, 2, 3.
            AssignIndicesInRange(madiPortRangeDrivers.SelectMany(rangeDriver => rangeDriver.PrimaryMadiPortDrivers));

            MadiPortRangeDriversRegistry.Instance.RegisterMadiPortRangeDrivers(madiPortRangeDrivers, subHost);
            // Naming needs MadiPortRangeControllers, which is now set.
            this.UpdatePortNamesWithinRange();
            this.ConfigureImportedControllers();
        }

        /// <summary>
        /// Empty hook that runs after BeginInitControl has finished.
        /// </summary>
        protected virtual void FinishInit ()
        {
        }

        private void IntegratePortsIntoEnvironment (
            SubHost subHost)
        {
            PriroraAssert.Assert(this.MadiPortRangeControllers != null, "MadiPortRangeControllers != null");

            // Covers every MADI port of every range, not only the primary ports.
            foreach (MadiPortDriver madiPortDriver in this.MadiPortRangeControllers
                .SelectMany(rangeController => rangeController.MadiPortRangeDriver.MadiPorts))
            {
                madiPortDriver.IntegrateIntoEnvironment(environment, subHost);
            }
        }

        private static void AssignIndicesInRange (
            IEnumerable<PrimaryMadiPortDriver> primaryMadiPortDrivers)
        {
            int index = 0;
            foreach (PrimaryMadiPortDriver primaryMadiPortDriver in primaryMadiPortDrivers)
                primaryMadiPortDriver.IndexInRange = index++;
        }

        public event EventHandler<SampleRateEventArgs> SampleRateChanged;

        private void OnSampleRateChanged (SampleRateEventArgs e)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = this.SampleRateChanged;
            if (handler != null)
                handler(this, e);
        }

        // Notify subscribers that their snapshot data has been cleared, and they should
        // reset any visual representation
        public event EventHandler ClearedSnapshotData;

        private void OnClearedSnapshotData ()
        {
            var handler = this.ClearedSnapshotData;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private IEnumerable<int> GetPortNumbersInRange (int rangeIndex)
        {
            int numConnectorsPerRange = this.NumMadiPortsPerRange;
            // The range index is 0-based, so with 3 connectors per range, index 1 gives 4, 5, 6.
            return Enumerable.Range(rangeIndex * numConnectorsPerRange + 1, numConnectorsPerRange);
        }

        /// <summary>
        /// Maps a 1-based regular to the first port number of its range and formats that range as
        /// "first to last"; with a count of zero every regular gives "1 to 0".
        /// </summary>
        private struct PortRangeNameFormatter
        {
            public ushort ioCountPerConnector;

            public int GetFirstPortNumber(int regular)
            {
                return (regular - 1) * this.ioCountPerConnector + 1;
            }

            public string FormatRange(int firstPortNumber)
            {
                return string.Format("{0} to {1}", firstPortNumber, firstPortNumber + this.ioCountPerConnector - 1);
            }
        }
    }
}
