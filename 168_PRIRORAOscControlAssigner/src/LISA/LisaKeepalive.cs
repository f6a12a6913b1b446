/*
 * Caches the current showfile path from an assigner function and answers heartbeat getter requests
 * from one device with it. The constructor assigns an auto-event control to the
 * CurrentShowfilePath network function, so its text display changes update the cache.
 * RegisterHandlingWithDevice replaces the device, installs the getter handler and then sends the
 * integer 2 on the HeartbeatInt parameter.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.OscControl.Assigner.LISA
{
    internal class LisaKeepalive
    {
        private TranslatingOscDevice m_device;
        /// <summary>
        /// Null until the first text update arrives; heartbeat replies then use the fallback text
        /// "No session loaded.".
        /// </summary>
        private string m_currentShowfilePath;

        public LisaKeepalive()
        {
            AssignToProjectFunction();
        }

        private void AssignToProjectFunction()
        {
            var showfilePathChangedAssigner = new AutoEventAssignerControl(@"LisaHeartbeat",
                AssignerRegularity.PerConsole, 0, 0);
            showfilePathChangedAssigner.DisplayChanged += ProjectShowfilePathChangedHandler;
            AssignerLib.Assigner.TheAssigner.AssignById(showfilePathChangedAssigner,
                new NetworkFunctionId(@"CurrentShowfilePath", AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.CurrentServer));
        }

        private void ProjectShowfilePathChangedHandler(object sender, ValueEventArgs e)
        {
            // Non-text display values are ignored and the previous path is kept.
            if (e is TextValueEventArgs realValue)
            {
                m_currentShowfilePath = realValue.TxtValue;
            }
        }

        internal void NotifyLisaOfSessionChange()
        {
            m_device?.SendMessage(LisaOscProtocol.SessionChangedNoArgument, null);
        }

        public void RegisterHandlingWithDevice(TranslatingOscDevice device)
        {
            if (m_device != null)
            {
                // Removes the getter handler from the old device first so it is not left installed
                // there after the swap.
                DeregisterHandling();
            }

            m_device = device;
            RegisterHandling();
            SendProtocolVersion();
        }

        private void SendProtocolVersion()
        {
            m_device?.SendMessage(LisaOscProtocol.HeartbeatInt, 2);
        }

        internal void DeregisterHandling()
        {
            m_device?.RemoveGetterHandlerForParameter(LisaOscProtocol.GetterAddressModifier,
                LisaOscProtocol.HeartbeatString,
                SessionNameHandler);
        }

        private void RegisterHandling()
        {
            m_device?.AddGetterHandlerForParameter(LisaOscProtocol.GetterAddressModifier,
                LisaOscProtocol.HeartbeatString,
                SessionNameHandler);
        }

        private void SessionNameHandler(PriroraRugOsc.Core.OscMessage message)
        {
            // The reply is sent on HeartbeatString, the same parameter whose getter request
            // triggered it.
            m_device?.SendMessage(LisaOscProtocol.HeartbeatString, m_currentShowfilePath ?? "No session loaded.");
        }
    }
}
