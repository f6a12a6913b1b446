/*
 * Input action host for event-based triggers. It accepts only EventInputActionEventArgs, reports
 * itself as not routable and exposes no trigger signal destination, so unlike the GPI and MIDI
 * hosts it owns no device object and needs no Dispose override.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal class FormProviderDatabaseEditor : InputActionHost
    {
        public FormProviderDatabaseEditor(InputAction.FireHandler outputID)
            : base(outputID)
        {
        }

        public override bool IsRoutable
        {
            get
            {
                return false;
            }
        }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is EventInputActionEventArgs;
        }

        internal override ITriggerSignalDest TestEmulator
        {
            get
            {
                return null;
            }
        }
    }
}
