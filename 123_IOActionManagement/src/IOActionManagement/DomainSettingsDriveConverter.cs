/*
 * Adds an action-host base that accepts no settings object, since its ProcessesSettings returns
 * false for every input.
 */
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    internal abstract class DomainSettingsDriveConverter<TAction, TActionSettings> : ActionHost<TAction, TActionSettings>
    {
        private DomainSettingsDriveConverter()
        {
        }

        public override bool ProcessesSettings(TActionSettings actionSettings)
        {
            return false;
        }
    }
}
