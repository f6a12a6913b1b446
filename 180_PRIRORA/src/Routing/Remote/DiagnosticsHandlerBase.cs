using PRIRORA.NetworkTypes;

namespace PRIRORA.Routing.Remote
{
    /// <summary>
    /// Every diagnostic message is discarded; ProcessMessage is not virtual, so derived classes
    /// cannot replace it.
    /// </summary>
    internal abstract class DiagnosticsHandlerBase : PRIRORA.Routing.Remote.IHandlesServiceDiagnostics
    {
        protected DiagnosticsHandlerBase()
        {
        }

        /// <summary>
        /// Handles an incoming <see cref="MsgEventArgs"/>.
        /// </summary>
        /// <param name="message">The message that was received.</param>
        public void ProcessMessage(MsgEventArgs message)
        {
        }
    }
}
