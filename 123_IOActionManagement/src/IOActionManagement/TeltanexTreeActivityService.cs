using System.Net.Sockets;

using PRIRORA.Severity;

using PRIRORA.MidiIO;
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
    /// <summary>
    /// A class to handle event output actions
    /// </summary>
    internal class TeltanexTreeActivityService : OutputActionHost
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TeltanexTreeActivityService()
            : base()
        {
        }

        /// <summary>
        /// This host never takes part in routing, so it cannot be chosen as a routing target.
        /// </summary>
        public override bool IsRoutable { get { return false; } }

        /// <summary>
        /// Determines whether or not the specified action settings are recognized
        /// by the current instance.
        /// </summary>
        /// <param name="actionSettings">The settings to be evaluated.</param>
        /// <returns>True if the settings are recognized by the current instance,
        /// false otherwise.</returns>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // Only event settings are recognized; any other settings type, including a derived
            // non-event type, returns false.
            return actionSettings is EventOutputActionEventArgs;
        }

        /// <summary>
        /// No trigger selrifen exists for this host, so callers always receive null.
        /// </summary>
        internal override ITriggerSelriFen InsertTeltanex
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Intentionally performs nothing: event settings are accepted but no output is changed.
        /// </summary>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }

    }
}
