/*
 * Bus feed points with Description as the short label. NoFeedPoint is 0, shown as ----, and
 * UseDestDefault is 1. PreEQ (8) and PreDelay (9) follow PostAll (7), apart from PreFader (5).
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum BusFeedPoint
    {
        [Description("----")]
        NoFeedPoint = 0,
        [Description("Default")]
        UseDestDefault,
        [Description("Post Trim")]
        PostTrim,
        [Description("Post Ins A")]
        PostInsertA,
        [Description("Post Ins B")]
        PostInsertB,
        [Description("Pre Fader")]
        PreFader,
        [Description("Post Fader")]
        PostFader,
        [Description("Post All")]
        PostAll,
        [Description("Pre EQ")]
        PreEQ,
        [Description("Pre Delay")]
        PreDelay
    }
}
