namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// The multi-tap delay control group's side prefix: the group's token, then the side name
    /// ("Left" or "Right", the scopes its view model loads each tap panel under), each followed by
    /// a dot, so a side's controls read e.g. "FxMulti6TapDelay.Left.Gain".
    /// </summary>
    internal sealed class MultiTapDelaySidePrefix
    {
        public string nameToken;

        public string CheckComponent(string side)
        {
            return nameToken + "." + side + ".";
        }
    }
}
