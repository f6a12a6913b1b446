/*
 * Six integer state constants numbered 0 through 5 in declaration order. They are plain ints
 * rather than an enum, so the compiler checks neither their range nor their type.
 */
namespace RecallableRouting
{
    static class FormSiteConditionSet
    {
        public const int stateMediaDelayHiSpeedHVACDisabled = 0;
        public const int stateMediaDelayHiSpeedHVACEnabled = 1;
        public const int stateMediaDelayHiSpeedHVACError = 2;
        public const int stateMediaDelayHiSpeedHVACPending = 3;
        public const int stateMediaDelayHiSpeedHVACReady = 4;
        public const int stateMediaDelayHiSpeedHVACUnknown = 5;
    }
}
