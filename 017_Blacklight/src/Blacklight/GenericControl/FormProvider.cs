/*
 * Context set for a secondary port driver: it runs base initialisation, then signals completion,
 * creating nothing else.
 */
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    internal class FormProvider : ContextSet
    {
        public FormProvider(SecondaryBlacklightPortDriver blacklightPortDriver) : base(blacklightPortDriver) {}

        public override void InitControl()
        {
            base.InitControl();

            BlacklightPortDriver.HandleInitControlComplete();
        }
    }
}
