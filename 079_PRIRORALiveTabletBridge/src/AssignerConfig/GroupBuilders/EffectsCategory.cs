namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// The category an effects screen's groups are built under; it is the regular of the tablet's
    /// effects screen control group (the path processing page assigns "TabletFXScreen" at regular 1).
    /// </summary>
    internal enum EffectsCategory
    {
        Live = 1
    }
}
