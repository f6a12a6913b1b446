/*
 * Exposes the LISA master volume as a read-only percent display function fed by OSC messages from
 * one device. Registering with a device removes the handler from any earlier device, stores the
 * new one and adds MasterValueHandler for the master volume parameter. Each valid message is
 * pushed to displays as a real value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.LISA
{
    internal class LisaMasterTrackerFunction : ReadonlyRealAssignerFunction
    {
        private TranslatingOscDevice m_device;

        public LisaMasterTrackerFunction(string name) : base(name, AssignerRegularity.PerConsole, 0, 0,
            DisplayAs.DisplayAsPercent, 0, 0, 100)
        {
        }

        internal void RegisterHandlingWithDevice(TranslatingOscDevice device)
        {
            m_device?.RemoveHandlerForParameter(LisaOscProtocol.MasterVolumeRealParameter, MasterValueHandler);
            m_device = device;

            RegisterHandling();
        }

        internal void DeregisterHandling()
        {
            m_device?.RemoveHandlerForParameter(LisaOscProtocol.MasterVolumeRealParameter, MasterValueHandler);
        }

        private void RegisterHandling()
        {
            m_device?.AddHandlerForParameter(LisaOscProtocol.MasterVolumeRealParameter,
                MasterValueHandler, out _);
        }

        private void MasterValueHandler(OscMessage oscMessage)
        {
            // Only a boxed double as first argument passes; an empty message or a float or int
            // argument falls through to the assertion.
            if (oscMessage.Count > 0 && oscMessage[0] is double masterRealValue)
            {
                SendToDisplays(new RealValueEventArgs(masterRealValue));
                return;
            }

            // The type stays null for an empty message so the assertion text can still be built.
            var argType = oscMessage.Count > 0 ? oscMessage[0].GetType() : null;
            PriroraAssert.Fail($"{nameof(LisaMasterTrackerFunction)}.{nameof(MasterValueHandler)} received invalid argument. OscAddress: {oscMessage.Address}; argument count: {oscMessage.Count}; arg type: {argType?.ToString() ?? "null"}");
        }
    }
}
