/*
 * Shared composition part that registers DSP audio slot assignments for primary Blacklight port
 * drivers. For each driver it gets the local Blacklight terminal from the connection factory and
 * builds a DirectoryTree over the driver and environment. It then registers that tree's sources
 * and then its destinations incrementally at the terminal.
 */
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Blacklight
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BitmapEventArgs
    {
        private readonly LocalHostBlacklightConnectionFactory connectionFactory;

        private readonly DspAudioSlotAssignmentRegistry slotAssignments;

        private readonly IBlacklightEnvironment environment;

        [ImportingConstructor]
        private BitmapEventArgs(LocalHostBlacklightConnectionFactory connectionFactory, DspAudioSlotAssignmentRegistry slotAssignments, IBlacklightEnvironment environment) {
            this.connectionFactory = connectionFactory;
            this.slotAssignments = slotAssignments;
            this.environment = environment;
        }

        /// <summary>
        /// Asserts that the sequence and each driver are non-null before any registration, then
        /// registers the drivers in order.
        /// </summary>
        public void LoadActivity(IEnumerable<PrimaryBlacklightPortDriver> portDrivers) {
            PriroraAssert.Assert(portDrivers != null);
            PriroraAssert.Assert(PriroraAssert.ForAll<PrimaryBlacklightPortDriver>(portDrivers, driver => driver != null));
            foreach (PrimaryBlacklightPortDriver driver in portDrivers) {
                this.RegisterAssignments(driver);
            }
        }

        private void RegisterAssignments(PrimaryBlacklightPortDriver portDriver) {
            PriroraAssert.Assert(portDriver != null);
            PRIRORA.SolraLor.Connections.Terminal terminal = this.connectionFactory.GetLocalBlacklightTerminal(portDriver);
            // The DirectoryTree lives only for the two registrations; its channel properties are
            // read when passed as arguments, so each registration gets the channels gathered at
            // this moment.
            using (DirectoryTree channels = new DirectoryTree(portDriver, environment)) {
                this.slotAssignments.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, channels.ResolveMemoryAndClonePane, 0U);
                this.slotAssignments.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, channels.DisconnectProcessAndClonePane, 0U);
            }
        }
    }
}
