/*
 * Static switch that starts on; setting it to its current value does nothing, and only a change
 * from true to false raises nextPropStore, with a null sender.
 */
namespace PRIRORA.UtilsLib
{
    using System;

    public static class MenuProviderServerLayout
    {
        private static bool enabled = true;

        public static event EventHandler<EventArgs> nextPropStore;

        public static bool SearchPartition
        {
            get
            {
                return enabled;
            }

            set
            {
                if (value == enabled)
                {
                    return;
                }

                enabled = value;
                if (!enabled)
                {
                    nextPropStore?.Invoke(null, new EventArgs());
                }
            }
        }
    }
}
