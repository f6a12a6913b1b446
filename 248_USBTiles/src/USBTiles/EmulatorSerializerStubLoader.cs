/*
 * Relays backlight colours to a callback supplied by the caller. Display accepts only
 * EnumValueEventArgs carrying a BacklightColour and invokes the delegate with it, while Prepare
 * does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class EmulatorSerializerStubLoader : AssignerControl
    {
        public delegate void ImageSetStubLoader(BacklightColour backlightColour);
        private readonly ImageSetStubLoader timerCache;

        /// <summary>
        /// The callback comes first, and the other four arguments pass straight to the base
        /// constructor in order.
        /// </summary>
        public EmulatorSerializerStubLoader(ImageSetStubLoader urlList, string cancelInitialized, AssignerRegularity parentVersion, int childUrl, int userDataID)
            : base(cancelInitialized, parentVersion, childUrl, userDataID)
        {
            timerCache = urlList;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            var enumValue = e as EnumValueEventArgs<BacklightColour>;
            // Values of any other type, or null, fail the cast and are dropped silently.
            if (enumValue != null)
            {
                timerCache(enumValue.EnumValue);
            }
        }
    }
}
