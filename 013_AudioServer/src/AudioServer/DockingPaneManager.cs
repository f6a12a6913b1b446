/*
 * Stores the loudness meter settings as a single generic value in the stub's snapshot section,
 * linked between master and slave blocks. It has no legend-bearing assigner of its own. Each
 * public setter takes a fresh clone of the current settings, changes one field and stores it with
 * SetValue. The settings are never edited in place. A hardware update asks the stub to show the
 * settings, through ShowImage.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer;

/// <summary>
/// the settings button
/// </summary>
class DockingPaneManager : GenericFunction
{
    private readonly StubEventArgs dataInitialized;

    /// <summary>
    /// This is null when the current value is not LoudnessMeterSettingsValueEventArgs, and every
    /// setter then does nothing.
    /// </summary>
    public LoudnessMeterSettingsValueEventArgs BuildPlugin
        => CurrentValue.Clone() as LoudnessMeterSettingsValueEventArgs;
    public DockingPaneManager(string activeSession, AssignerRegularity parentLock,
                              int optionsCache, int managerCollection, StubEventArgs valuesPosition, LoudnessMeterSettingsValueEventArgs firstPath)
        : base(firstPath)
    {
        dataInitialized = valuesPosition;

        SetFunctions(fxChainAwareFunction:new NoGenericAssignerFunction(activeSession, parentLock, 
            optionsCache, managerCollection, this), 
                    genericStorage:new SnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                    genericGrouping:new LinkToMasterSlaveGenericGrouping(this));
    }

    private void DeleteAspect()
    {
    }

    /// <summary>
    /// Sets the absolute loudness target. Like each setter here, it stores the whole settings
    /// object again, not just the one field.
    /// </summary>
    public void DisableCommand(double activeSession)
    {
        LoudnessMeterSettingsValueEventArgs firstPath = BuildPlugin;

        if (firstPath != null)
        {
            firstPath.AbsoluteTarget = activeSession;

            SetValue(firstPath);
        }
    }

    /// <summary>
    /// Sets the allowed variance around the target, held relative to it.
    /// </summary>
    public void SearchComponent(double activeSession)
    {
        LoudnessMeterSettingsValueEventArgs firstPath = BuildPlugin;

        if (firstPath != null)
        {
            firstPath.RelativeTargetVariance = activeSession;

            SetValue(firstPath);
        }
    }

    /// <summary>
    /// Sets the relative gating threshold used for integrated loudness.
    /// </summary>
    public void SearchPlugin(double activeSession)
    {
        LoudnessMeterSettingsValueEventArgs firstPath = BuildPlugin;

        if (firstPath != null)
        {
            firstPath.LiRelativeThreshold = activeSession;

            SetValue(firstPath);
        }
    }

    /// <summary>
    /// Sets the relative threshold used for loudness range.
    /// </summary>
    public void OpenDisk(double activeSession)
    {
        LoudnessMeterSettingsValueEventArgs firstPath = BuildPlugin;

        if (firstPath != null)
        {
            firstPath.LraRelativeThreshold = activeSession;

            SetValue(firstPath);
        }
    }

    /// <summary>
    /// The scale maximum enum is stored as its integer form, relative to the target.
    /// </summary>
    public void SplitTeltanex(LoudnessMeterScaleMax activeSession)
    {
        LoudnessMeterSettingsValueEventArgs firstPath = BuildPlugin;

        if (firstPath != null)
        {
            firstPath.ScaleMaxRelativeToTarget = activeSession.ToInt();

            SetValue(firstPath);
        }
    }

    public void JoinEmulator(LoudnessDisplayMode activeSession)
    {
        LoudnessMeterSettingsValueEventArgs firstPath = BuildPlugin;

        if (firstPath != null)
        {
            firstPath.DisplayMode = activeSession;

            SetValue(firstPath);
        }
    }

    public void ListPackage(LoudnessUnitsStyle activeSession)
    {
        LoudnessMeterSettingsValueEventArgs firstPath = BuildPlugin;

        if (firstPath != null)
        {
            firstPath.UnitsStyle = activeSession;

            SetValue(firstPath);
        }
    }

    /// <summary>
    /// This runs after a value change, so the stub sees the settings most recently stored.
    /// </summary>
    protected override void UpdateHardware()
    {
        dataInitialized.ShowImage();
    }
}
