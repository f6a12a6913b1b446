/*
 * Secondary-port controller that adds nothing of its own; all function registration comes from the
 * ConfigOptions base through the driver passed in.
 */
namespace Blacklight.GenericControl
{
    using PRIRORA.Blacklight;

    /// <summary>
    /// Controller for a secondary Blacklight port
    /// </summary>
    internal class BitmapLayout : ConfigOptions
    {
        #region Constructors and Destructors

        public BitmapLayout(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        {
        }

        #endregion Constructors and Destructors
    }
}
