/*
 * A base host whose ProcessesSettings rejects every settings object for any TAction and TSettings.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal abstract class NonProcessingActionHost<TAction, TSettings> : ActionHost<TAction, TSettings>
    {
        private NonProcessingActionHost()
        {
        }

        public override bool ProcessesSettings(TSettings actionSettings)
        {
            return false;
        }
    }
}
