/*
 * Defines two channel view values, numbered 0 and 1 by their order.
 */
namespace PRIRORA.NetworkTypes {
    public enum ScreenViewChannelViews {
        /// <summary>
        /// As value 0, this is the default of an unset field.
        /// </summary>
        ChannelView,
        ChannelView2
    }
}
