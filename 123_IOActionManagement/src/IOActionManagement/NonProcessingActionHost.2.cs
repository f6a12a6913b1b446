/*
 * Base host whose ProcessesSettings answers false for every settings object, so it takes on none.
 */
using PRIRORA.IOActionManagement;

namespace IOActionManagement
{
    internal abstract class NonProcessingActionHost<TAction, TSettings> : ActionHost<TAction, TSettings>
    {
        private NonProcessingActionHost()
        {
        }

        public override bool ProcessesSettings(TSettings actionSettings) => false;
    }
}
