/*
 * Sets up the MADI buffer card family as one shared MEF part, exported both as a GlobalController
 * and under its own type so other parts can import it directly. Ranges are named by letter. One
 * buffer card driver is built for each pairing of a range index with a name. The resulting driver
 * array is then turned into port range controllers that share the injected device manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Madi.GenericControl
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(GlobalController))]
    [Export]
    public sealed class GlobalMadiBufferCardsController : BulkIOFamilyController
    {
        readonly DeviceManager _deviceManager;

        [ImportingConstructor]
        public GlobalMadiBufferCardsController(DeviceManager deviceManager)
            : base(new MadiIoRange(AudioEngineLib.AudioEngine.LocalMadiConnectorIndices, AudioEngineLib.AudioEngine.LocalMadiConnectorIndices, AudioEngineLib.AudioEngine.LocalMadiConnectorIndices, ConsoleSampleRateStatus.Instance, TdmScheme.InterleavedPorts), SubHostLookup.Instance)
        {
            _deviceManager = deviceManager;
        }

        public override IEnumerable<string> RangeNames
        {
            get
            {
                // Yields the 26 strings A to Z in order; invariant culture keeps the text
                // independent of the current culture.
                for (var i = 'A'; i <= 'Z'; i++)
                {
                    yield return i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        public override IEnumerable<string> GlobalPortNames => NumericalPortNames;

        protected override AssignerRegularity Regularity => AssignerRegularity.PerMadiCard;
        public override int NumMadiPortsPerRange => 4;

        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            // Zip pairs each range index with the name at the same position and stops at the
            // shorter sequence, so three indices give drivers named A, B and C, and any index past
            // the 26th gets no driver.
            return RangeIndices.Zip(RangeNames, CreateMadiBufferCardDriver).Cast<MadiPortRangeDriver>().ToArray();
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            // Builds one controller per driver, in the order of the driver array.
            return madiPortRangeDrivers.Select(CreateMadiPortRangeController).ToArray();
        }

        MadiBufferCardDriver CreateMadiBufferCardDriver(int rangeIndex, string rangeName)
        {
            // Each card driver starts active and carries the connectors looked up for its own
            // range index.
            var portRangeDriver = new MadiBufferCardDriver(rangeIndex, GetMadiConnectors(rangeIndex)){
                                                                                                       Name = rangeName, IsActive = true
                                                                                                   };
            return portRangeDriver;
        }
        MadiPortRangeController CreateMadiPortRangeController(MadiPortRangeDriver madiPortRangeDriver)
        {
            // Every controller receives the same device manager that was injected into this part.
            return new MadiPortRangeController(madiPortRangeDriver, _deviceManager);
        }
    }
}
