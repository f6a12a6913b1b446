namespace PRIRORA.BulkIO.GenericControl
{
    using System.Collections.Generic;
    using System.Linq;

    using global::BulkIO.GenericControl;

    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a range of MADI ports which can host <see cref="Device"/>s.
    /// </summary>
    public class MadiPortRangeController : Controller, ISnapshotable<CardConfiguration>, IHasMutableData
    {
        /// <summary>
        /// Cache for the last card snapshot.
        /// </summary>
        private CardConfiguration lastSnapshot;

        /// <summary>
        /// Cached version of card data to determine if data has changed
        /// </summary>
        private CardConfiguration savedSnapshot;

        /// <summary>
        /// MADI port range hardware being emulated
        /// </summary>
        private readonly MadiPortRangeDriver madiPortRangeDriver;

        /// <summary>
        /// Port controllers for the primary ports.
        /// </summary>
        private readonly MadiPortController[] primaryMadiPortControllers;

        /// <summary>
        /// Port controllers for the secondary ports.
        /// </summary>
        private readonly MadiPortController[] secondaryMadiPortControllers;

        /// <summary>
        /// Initializes a new instance of <see cref="MadiPortRangeController"/>.
        /// </summary>
        /// <param name="madiPortRangeDriver">
        /// Hardware being emulated
        /// </param>
        /// <param name="deviceManager">
        /// Device controller. Will be attached to primary ports.
        /// </param>
        public MadiPortRangeController(MadiPortRangeDriver madiPortRangeDriver, DeviceManager deviceManager = null)
        {
            PriroraAssert.Assert(madiPortRangeDriver != null, "madiPortRangeDriver != null");

            this.madiPortRangeDriver = madiPortRangeDriver;
            // Primary controllers must exist before AllMadiPortControllers is used, because that
            // list puts primaries first and secondaries after them.
            this.primaryMadiPortControllers = this.CreatePrimaryMadiPortControllers(deviceManager);
            this.secondaryMadiPortControllers = this.CreateSecondaryMadiPortControllers();
        }

        /// <summary>
        /// Method to create and populate controllers for primary ports
        /// </summary>
        /// <returns>
        /// Port controllers for the primary ports.
        /// </returns>
        private MadiPortController[] CreatePrimaryMadiPortControllers(DeviceManager deviceManager)
        {
            return this.MadiPortRangeDriver.PrimaryMadiPortDrivers.Select(
                primary => new MadiPortController(primary, deviceManager)).ToArray();
        }

        /// <summary>
        /// Method to create and populate controllers for secondary ports
        /// </summary>
        /// <returns>
        /// Port controllers for the secondary ports.
        /// </returns>
        private MadiPortController[] CreateSecondaryMadiPortControllers()
        {
            return this.MadiPortRangeDriver.SecondaryMadiPorts.Select<SecondaryMadiPortDriver, MadiPortController>(
                driver => new MadiPortController(driver)).ToArray();
        }

        /// <summary>
        /// Creates and configures <see cref="MadiPortController"/> assigner functions providing access to the <see cref="MadiPortDriver"/>s => a remote control interface.
        /// </summary>
        public override void InitControl()
        {
            var hardwareNamePrefix = this.MadiPortRangeDriver.BuildFunctionNamePrefix();
            AssignerRegularity regularity = this.MadiPortRangeDriver.Regularity;
            // The card index is shifted by one, so the card at driver index 0 publishes its
            // functions at index 1, with a second index of 0.
            int index = this.MadiPortRangeDriver.Index + 1;

            // card name
            new HardwareComponentNameAssignerFunction(
                new FunctionId($"{hardwareNamePrefix}CardName", regularity, index, 0),
                this.MadiPortRangeDriver);
            new HardwareIsFittedAssignerFunction(
                new FunctionId($"{hardwareNamePrefix}CardIsFitted", regularity, index, 0),
                this.MadiPortRangeDriver);

            foreach (var item in this.MadiPortRangeDriver.RedundantMadiPortPairs)
            {
                // The CardRedundantPairStatusFunction instances register in their constructors and are not kept.
                new CardRedundantPairStatusFunction(regularity, index, item, hardwareNamePrefix);
            }

            foreach (var madiPortController in this.AllMadiPortControllers)
            {
                // Each port must create its redundancy function before the linking below reads it.
                madiPortController.CreateAssignerFunctions();
            }

            var portControllersArray = this.AllMadiPortControllers.ToArray();
            // Linking pairs neighbours in the flattened primary-then-secondary order, so element
            // 2k is treated as main and 2k+1 as backup. With an odd count no port is linked.
            if (portControllersArray.Length % 2 == 0)
            {
                // number of port controllers is even
                RedundancyEnabledStateFunctionFactory.LinkMainAndBackupFunctions(portControllersArray);
            }

            // store data back into the snapshot cache
            this.savedSnapshot = this.lastSnapshot = this.MadiPortRangeDriver.Configuration;
        }

        /// <summary>
        /// Gets the Tempest hardware implementation.
        /// </summary>
        public MadiPortRangeDriver MadiPortRangeDriver => this.madiPortRangeDriver;

        /// <summary>
        /// Gets the port controllers for the primary ports.
        /// </summary>
        public MadiPortController[] PrimaryMadiPortControllers => this.primaryMadiPortControllers;

        /// <summary>
        /// Gets the port controllers for the secondary ports.
        /// </summary>
        public MadiPortController[] SecondaryMadiPortControllers => this.secondaryMadiPortControllers;

        /// <summary>
        /// Gets the <see cref="MadiPortController"/>s (both primary and secondary).
        /// </summary>
        public IEnumerable<MadiPortController> AllMadiPortControllers
        {
            get
            {
                return Enumerables.Flatten(this.PrimaryMadiPortControllers, this.SecondaryMadiPortControllers);
            }
        }

        /// <summary>
        /// Disable reporting of all MADIs
        /// </summary>
        protected void DisableAllMadiPortStatusReporting()
        {
            foreach (var madiPortController in this.AllMadiPortControllers)
            {
                madiPortController.DisableStatusReporting();
            }
        }

        /// <inheritdoc/>
        public bool DataChanged
        {
            get { return !this.savedSnapshot.Equals(this.lastSnapshot); }
        }

        /// <inheritdoc/>
        public void ResetDataChanged()
        {
            this.savedSnapshot = this.lastSnapshot;
        }

        /// <inheritdoc />
        public CardConfiguration CurrentSnapshot => this.lastSnapshot = this.MadiPortRangeDriver.Configuration;

        /// <inheritdoc />
        public bool LoadSnapshot(CardConfiguration snapshot)
        {
            if (snapshot.PortConfigurations != null)
            {
                // Duplicate IndexInRange values are rejected before anything is loaded, so a bad
                // snapshot changes no port. For example, indices 0, 1 and 1 give 2 distinct values
                // against a length of 3 and throw.
                if (snapshot.PortConfigurations.Select(configuration => configuration.IndexInRange).Distinct().Count()
                    != snapshot.PortConfigurations.Length)
                {
                    throw new System.ArgumentException(
                        "MADI port configurations contain multiple configurations referring to the same port",
                        nameof(snapshot));
                }

                foreach (var portConfiguration in snapshot.PortConfigurations)
                {
                    int index = portConfiguration.IndexInRange;

                    // Only primary ports are restored. Indices at or beyond the primary count are
                    // ignored, and negative indices are not checked here.
                    if (index < this.PrimaryMadiPortControllers.Length)
                    {
                        // restore primary port
                        this.PrimaryMadiPortControllers[index].LoadSnapshot(portConfiguration);
                    }
                }
            }

            return true;
        }

        /// <inheritdoc />
        public void ClearSnapshotableData()
        {
            foreach (var madiPortController in this.PrimaryMadiPortControllers)
            {
                madiPortController.ClearSnapshotableData();
            }

            foreach (var madiPortController in this.SecondaryMadiPortControllers)
            {
                madiPortController.ClearSnapshotableData();
            }

            // store data back into the snapshot cache
            this.savedSnapshot = this.lastSnapshot = this.MadiPortRangeDriver.Configuration;
        }
    }
}
