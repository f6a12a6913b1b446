/*
 * Holds the seven adjustable controls of a bass-amp effect panel and, optionally, one label
 * display per control, and hands them to an assigner scope by name. The constructor always creates
 * the seven controls as children and creates the seven labels only when makeLabelViewModel is
 * true. LoadInScope checks the same readonly flag before passing the labels. Each control's key is
 * its property name, and each label's key is its control's key followed by "Label", for example
 * "Drive" and "DriveLabel".
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other;

public class BassAmpViewModel : ContainerViewModel, ILoadsInAssignerScope
{
    private SelectableRealAssignerControlData drive;
    private SelectableRealAssignerControlData presence;
    private SelectableRealAssignerControlData blend;
    private SelectableRealAssignerControlData bass;
    private SelectableRealAssignerControlData mid;
    private SelectableRealAssignerControlData treble;
    private SelectableRealAssignerControlData postGain;
    private LabelDisplayViewModel driveLabel;
    private LabelDisplayViewModel presenceLabel;
    private LabelDisplayViewModel blendLabel;
    private LabelDisplayViewModel bassLabel;
    private LabelDisplayViewModel midLabel;
    private LabelDisplayViewModel trebleLabel;
    private LabelDisplayViewModel postGainLabel;
    /// <summary>
    /// Set only in the constructor; LoadInScope reads it, so the labels it passes are exactly the
    /// ones that were created.
    /// </summary>
    private readonly bool hasLabels;

    /// <summary>
    /// The flag defaults to false, and then all seven label properties stay null.
    /// </summary>
    public BassAmpViewModel(bool makeLabelViewModel = false)
    {
        hasLabels = makeLabelViewModel;

        // Each assignment stores the instance through the property's private setter and passes the
        // same object to AddChildren.
        AddChildren(
            Drive = new(),
            Presence = new(),
            Blend = new(),
            Bass = new(),
            Mid = new(),
            Treble = new(),
            PostGain = new()
        );

        // Labels are created in a second AddChildren call that comes after all seven controls.
        if (hasLabels)
        {
            AddChildren(
                DriveLabel = new(),
                PresenceLabel = new(),
                BlendLabel = new(),
                BassLabel = new(),
                MidLabel = new(),
                TrebleLabel = new(),
                PostGainLabel = new()
            );
        }
    }

    /// <summary>
    /// Returns a constant that marks this panel as the BassAmp kind of effect.
    /// </summary>
    public EffectsRackType EffectType => EffectsRackType.BassAmp;

    public SelectableRealAssignerControlData Drive
    {
        get => drive;
        private set => drive = value;
    }

    public SelectableRealAssignerControlData Presence
    {
        get => presence;
        private set => presence = value;
    }

    public SelectableRealAssignerControlData Blend
    {
        get => blend;
        private set => blend = value;
    }

    public SelectableRealAssignerControlData Bass
    {
        get => bass;
        private set => bass = value;
    }

    public SelectableRealAssignerControlData Mid
    {
        get => mid;
        private set => mid = value;
    }

    public SelectableRealAssignerControlData Treble
    {
        get => treble;
        private set => treble = value;
    }

    public SelectableRealAssignerControlData PostGain
    {
        get => postGain;
        private set => postGain = value;
    }

    /// <summary>
    /// Null unless the constructor got makeLabelViewModel set to true, as are the other six label
    /// properties.
    /// </summary>
    public LabelDisplayViewModel DriveLabel
    {
        get => driveLabel;
        private set => driveLabel = value;
    }

    public LabelDisplayViewModel PresenceLabel
    {
        get => presenceLabel;
        private set => presenceLabel = value;
    }

    public LabelDisplayViewModel BlendLabel
    {
        get => blendLabel;
        private set => blendLabel = value;
    }

    public LabelDisplayViewModel BassLabel
    {
        get => bassLabel;
        private set => bassLabel = value;
    }

    public LabelDisplayViewModel MidLabel
    {
        get => midLabel;
        private set => midLabel = value;
    }

    public LabelDisplayViewModel TrebleLabel
    {
        get => trebleLabel;
        private set => trebleLabel = value;
    }

    public LabelDisplayViewModel PostGainLabel
    {
        get => postGainLabel;
        private set => postGainLabel = value;
    }

    /// <summary>
    /// Virtual, unlike the auto-pan LoadInScope, so a subclass can change what is passed; an
    /// override that never calls base.LoadInScope never hands these controls to the scope.
    /// </summary>
    public virtual void LoadInScope(AssignerScope assignerScope)
    {
        assignerScope.BuildAssignerControls(new()
        {
            { Drive, "Drive" },
            { Presence, "Presence" },
            { Blend, "Blend" },
            { Bass, "Bass" },
            { Mid, "Mid" },
            { Treble, "Treble" },
            { PostGain, "PostGain" }
        });
        
        // Without this check, a panel built without labels would pass seven null labels to the
        // scope.
        if (hasLabels)
        {
            assignerScope.BuildAssignerControls(new()
            {
                { DriveLabel, "DriveLabel" },
                { PresenceLabel, "PresenceLabel" },
                { BlendLabel, "BlendLabel" },
                { BassLabel, "BassLabel" },
                { MidLabel, "MidLabel" },
                { TrebleLabel, "TrebleLabel" },
                { PostGainLabel, "PostGainLabel" }
            });
        }
    }
}
