/*
 * Registers each primary Blacklight port driver's DSP sources and destinations with the shared
 * slot-assignment registry, at that driver's local Blacklight terminal. CopyResource checks the
 * driver list and passes each driver to CheckPath. CheckPath gets the terminal from the connection
 * factory and uses a TextFileSerializer to pick the channels. MEF creates one shared instance and
 * passes in its three collaborators through the constructor.
 */
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Blacklight
{
    /// <summary>
    /// Registers the DSP sources and destinations of Blacklight ports as slot
    /// assignments at their local terminals.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class GroupProvider
    {
        [ImportingConstructor]
        GroupProvider(LocalHostBlacklightConnectionFactory connectionFactory, DspAudioSlotAssignmentRegistry slotAssignments
            , IBlacklightEnvironment environment)
        {
            _connectionFactory = connectionFactory;

            _slotAssignments = slotAssignments;
            _environment = environment;
        }

        public void CopyResource(IEnumerable<PrimaryBlacklightPortDriver> drivers)
        {
            PriroraAssert.Assert(drivers != null);
            // Each element must also be non-null, because CheckPath dereferences every driver.
            PriroraAssert.Assert(PriroraAssert.ForAll(drivers, p => p != null));

            foreach (var p in drivers)
                CheckPath(p);
        }

        void CheckPath(PrimaryBlacklightPortDriver driver)
        {
            PriroraAssert.Assert(driver != null);

            var terminal = _connectionFactory.GetLocalBlacklightTerminal(driver);
            // The serializer lives only for the two registrations below and is disposed
            // afterwards; sources and destinations are registered against the same terminal.
            using (var serializer = new TextFileSerializer(driver, _environment))
            {
                _slotAssignments.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, serializer.SplitContextAndJoinDirectory, 0);
                _slotAssignments.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, serializer.DisablePackageAndJoinDirectory, 0);
            }
        }

        readonly LocalHostBlacklightConnectionFactory _connectionFactory;
        readonly DspAudioSlotAssignmentRegistry _slotAssignments;
        readonly IBlacklightEnvironment _environment;
    }
}
