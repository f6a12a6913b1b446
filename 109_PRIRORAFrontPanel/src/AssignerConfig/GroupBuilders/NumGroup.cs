namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// The regulars the screen query groups give their group ids: the page's groups sit at
    /// regular One, the per-slot groups under them at regular None (as the live tablet bridge's
    /// copy of the same builder gives them, 1 and 0).
    /// </summary>
    internal static class NumGroup
    {
        public const int None = 0;
        public const int One = 1;
    }
}
