namespace Blacklight
{
#region USING_DIRECTIVES

using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.BulkIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.DspIO;

#endregion

    /// <summary>
    ///     Coordinates the streaming of an audio signal to and from the DSP core.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddinStack
    {
        #region READ-ONLY FIELDS

        /// <summary>
        ///     The blacklight connection factory.
        /// </summary>
        private readonly LocalHostBlacklightConnectionFactory connectionFactory;

        /// <summary>
        ///     The streamer registry.
        /// </summary>
        private readonly SignalTypeStreamerRegistry streamerRegistry;

        /// <summary>
        ///     The DSP audio signal streamer.
        /// </summary>
        private readonly DspAudioSignalStreamer signalStreamer;

        /// <summary>
        ///     The slot assignment registry.
        /// </summary>
        private readonly DspAudioSlotAssignmentRegistry slotAssignmentRegistry;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="AddinStack"/> class.
        /// </summary>
        /// <param name="connectionFactory">The blacklight connection factory.</param>
        /// <param name="streamerRegistry">The streamer registry.</param>
        /// <param name="signalStreamer">The DSP audio signal streamer.</param>
        /// <param name="slotAssignmentRegistry">The slot assignment registry.</param>
        [ImportingConstructor]
        private AddinStack(
            LocalHostBlacklightConnectionFactory connectionFactory, 
            SignalTypeStreamerRegistry streamerRegistry, 
            DspAudioSignalStreamer signalStreamer,
            DspAudioSlotAssignmentRegistry slotAssignmentRegistry)
        {
            this.connectionFactory = connectionFactory;
            this.streamerRegistry = streamerRegistry;
            this.signalStreamer = signalStreamer;
            this.slotAssignmentRegistry = slotAssignmentRegistry;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Sets up streamers and slot assignments for each of the port drivers.
        /// </summary>
        /// <param name="portDrivers">The blacklight port drivers.</param>
        public void CheckAction(IEnumerable<PrimaryBlacklightPortDriver> portDrivers)
        {
            foreach (PrimaryBlacklightPortDriver portDriver in portDrivers)
            {
                this.AssociateStreamer(portDriver);
                this.AssignSlots(portDriver);
            }
        }

        /// <summary>
        /// Associates the DSP audio signal streamer with the terminal of the port.
        /// </summary>
        /// <param name="portDriver">The blacklight port driver.</param>
        private void AssociateStreamer(PrimaryBlacklightPortDriver portDriver)
        {
            Terminal terminal = this.connectionFactory.GetLocalBlacklightTerminal(portDriver);
            this.streamerRegistry.AssociateStreamerWithTerminal(terminal, this.signalStreamer);
        }

        /// <summary>
        /// Assigns sources and destinations to a DSP core.
        /// </summary>
        /// <param name="portDriver">The blacklight port driver.</param>
        private void AssignSlots(PrimaryBlacklightPortDriver portDriver)
        {
            Terminal terminal = this.connectionFactory.GetLocalBlacklightTerminal(portDriver);
            using (DriveSite driveSite = new DriveSite(portDriver))
            {
                this.slotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, driveSite.AllocateDriveAndClearCommand);
                this.slotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, driveSite.ResolveFormAndClearCommand);
            }
        }

        #endregion
    }
}
