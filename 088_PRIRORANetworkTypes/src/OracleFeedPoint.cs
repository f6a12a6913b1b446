/*
 * Defines feed points numbered implicitly from PostLargeFader = 0 to OtherFader = 10.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OracleFeedPoint
    {
        [MenuItemHeader("LF After Fader")]
        PostLargeFader,
        [MenuItemHeader("LF Pre Fader")]
        PreLargeFader,
        [MenuItemHeader("SF After Fader")]
        PostSmallFader,
        [MenuItemHeader("SF Pre Fader")]
        PreSmallFader,
        /// <summary>
        /// PostLargeFaderPan, PostSmallFaderPan and the last three members carry no MenuItemHeader,
        /// unlike the rest.
        /// </summary>
        PostLargeFaderPan,
        PostSmallFaderPan,
        [MenuItemHeader("After Fader")]
        PostFader,
        [MenuItemHeader("Pre Fader")]
        PreFader,
        EfxSend,
        Silence,
        OtherFader,
    }
}
