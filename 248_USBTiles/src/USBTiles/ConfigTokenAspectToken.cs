/*
 * Forwards backlight colour values to the delegate supplied at construction, so the control does
 * no drawing of its own. Prepare is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class ConfigTokenAspectToken : AssignerControl
    {
        public delegate void ClientSetAspectToken(BacklightColour backlightColour);

        private readonly ClientSetAspectToken urlEnabled;

        public ConfigTokenAspectToken(ClientSetAspectToken queryID, string activeFont, AssignerRegularity sessionCache, int uriHandle, int pathCache)
            : base(activeFont, sessionCache, uriHandle, pathCache)
        {
            urlEnabled = queryID;
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // do nothing
        } // Prepare

        public override void Display(ValueEventArgs e)
        {
            // Values that are not BacklightColour enum values are dropped without calling the
            // delegate.
            EnumValueEventArgs<BacklightColour> valueEventArgs = e as EnumValueEventArgs<BacklightColour>;
            if (valueEventArgs != null)
            {
                urlEnabled(valueEventArgs.EnumValue);
            }
        } // Display
    } // class ConfigTokenAspectToken
} // namespace USBTiles
