using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// The talkback groups' regularity, which the front panel pane menu list monitors the labels
    /// of and places the talkback group keys on.
    /// </summary>
    internal static class TalkbackGroupWindow
    {
        public const AssignerRegularity TalkbackGroupRegularity = AssignerRegularity.PerTalkbackGroup;
    }
}
