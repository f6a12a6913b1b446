/*
 * Holds the child view models of an auto-pan effect panel and hands them to an assigner scope,
 * each paired with a string key. The constructor always creates the base controls and adds them as
 * children. Two constructor flags decide whether five label displays and a shape-cycle switch are
 * also created. LoadInScope passes the same children to the scope, checking the same two flags, so
 * optional children are passed only when they were created. Every property has a private setter,
 * so the children are fixed once construction ends.
 */
using PRIRORA.Effects.ViewModels.Delay;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.Effects.ViewModels.Other;

/// <summary>
/// ILoadsInAssignerScope is the contract through which LoadInScope receives its scope; nothing in
/// this class calls LoadInScope itself.
/// </summary>
public class AutoPanViewModel : ContainerViewModel, ILoadsInAssignerScope
{
    private BPMViewModel bpm;
    private EnumValueAssignerControlViewModel noteValue;
    private LedSwitchAssignerControlViewModel tempoLink;
    private TempoButtonViewModel delayTimeTempo;
    private SelectableRealAssignerControlData offset;
    private SelectableRealAssignerControlData width;
    private SelectableRealAssignerControlData rate;
    private LedSwitchAssignerControlViewModel sin;
    private LedSwitchAssignerControlViewModel tri;
    private LedSwitchAssignerControlViewModel swLeftRight;
    private LedSwitchAssignerControlViewModel swRightLeft;
    private LedSwitchAssignerControlViewModel resetL;
    private LedSwitchAssignerControlViewModel resetCenterL;
    private LedSwitchAssignerControlViewModel resetCenterR;
    private LedSwitchAssignerControlViewModel resetR;
    private SelectableRealAssignerControlData steps;
    private SelectableRealAssignerControlData smoothing;
    private MeterGraphViewModel meterGraph;
    private LabelDisplayViewModel offsetLabel;
    private LabelDisplayViewModel widthLabel;
    private LabelDisplayViewModel rateLabel;
    private LabelDisplayViewModel stepsLabel;
    private LabelDisplayViewModel smoothingLabel;
    private LedSwitchAssignerControlViewModel shapeCycle;
    /// <summary>
    /// Both flags are set once in the constructor and read again in LoadInScope; being readonly
    /// keeps creation and loading in agreement about which optional children exist.
    /// </summary>
    private readonly bool hasLabels;
    private readonly bool hasShapeCycle;

    /// <summary>
    /// Both flags default to false, which gives a panel with only the base controls; the five label
    /// properties and ShapeCycle then stay null.
    /// </summary>
    public AutoPanViewModel(bool makeLabelViewModels = false, bool makeShapeCycleLedSwitch = false)
    {
        hasLabels = makeLabelViewModels;
        hasShapeCycle = makeShapeCycleLedSwitch;

        // Each assignment inside the argument list stores the new instance through the property's
        // private setter and also passes it to AddChildren, so the property and the child hold the
        // same object; target-typed new() takes its type from the property.
        AddChildren(
            Bpm = new(),
            NoteValue = new(),
            TempoLink = new(),
            DelayTimeTempo = new(),
            
            Offset = new(),
            Width = new(),
            Rate = new(),

            Sin = new(),
            Tri = new(),
            SwLeftRight = new(),
            SwRightLeft = new(),
            ResetL = new(),
            ResetCenterL = new(),
            ResetCenterR = new(),
            ResetR = new(),
            Steps = new(),
            Smoothing = new(),

            MeterGraph = new()
        );

        // Labels go to AddChildren in a separate second call that comes after the base controls,
        // including MeterGraph.
        if (hasLabels)
        {
            AddChildren(
                OffsetLabel = new(),
                WidthLabel = new(),
                RateLabel = new(),
                StepsLabel = new(),
                SmoothingLabel = new()
            );
        }

        if (hasShapeCycle)
        {
            AddChildren(
                ShapeCycle = new()
            );
        }
    }

    /// <summary>
    /// Returns a constant whatever flags were given, marking this panel as the AutoPan kind of
    /// effect.
    /// </summary>
    public EffectsRackType EffectType => EffectsRackType.AutoPan;
    
    /// <summary>
    /// Bound in LoadInScope under the key "BPM", in upper case, not under the property name.
    /// </summary>
    public BPMViewModel Bpm
    {
        get => bpm;
        private set => bpm = value;
    }

    public EnumValueAssignerControlViewModel NoteValue
    {
        get => noteValue;
        private set => noteValue = value;
    }

    public LedSwitchAssignerControlViewModel TempoLink
    {
        get => tempoLink;
        private set => tempoLink = value;
    }

    public TempoButtonViewModel DelayTimeTempo
    {
        get => delayTimeTempo;
        private set => delayTimeTempo = value;
    }

    public SelectableRealAssignerControlData Offset
    {
        get => offset;
        private set => offset = value;
    }

    public SelectableRealAssignerControlData Width
    {
        get => width;
        private set => width = value;
    }

    public SelectableRealAssignerControlData Rate
    {
        get => rate;
        private set => rate = value;
    }

    public LedSwitchAssignerControlViewModel Sin
    {
        get => sin;
        private set => sin = value;
    }

    public LedSwitchAssignerControlViewModel Tri
    {
        get => tri;
        private set => tri = value;
    }

    public LedSwitchAssignerControlViewModel SwLeftRight
    {
        get => swLeftRight;
        private set => swLeftRight = value;
    }

    public LedSwitchAssignerControlViewModel SwRightLeft
    {
        get => swRightLeft;
        private set => swRightLeft = value;
    }

    public LedSwitchAssignerControlViewModel ResetL
    {
        get => resetL;
        private set => resetL = value;
    }

    public LedSwitchAssignerControlViewModel ResetCenterL
    {
        get => resetCenterL;
        private set => resetCenterL = value;
    }

    public LedSwitchAssignerControlViewModel ResetCenterR
    {
        get => resetCenterR;
        private set => resetCenterR = value;
    }

    public LedSwitchAssignerControlViewModel ResetR
    {
        get => resetR;
        private set => resetR = value;
    }

    public SelectableRealAssignerControlData Steps
    {
        get => steps;
        private set => steps = value;
    }

    public SelectableRealAssignerControlData Smoothing
    {
        get => smoothing;
        private set => smoothing = value;
    }

    /// <summary>
    /// Bound under the key "Meter", not "MeterGraph".
    /// </summary>
    public MeterGraphViewModel MeterGraph
    {
        get => meterGraph;
        private set => meterGraph = value;
    }

    /// <summary>
    /// Null unless the constructor got makeLabelViewModels set to true; the same holds for
    /// WidthLabel, RateLabel, StepsLabel and SmoothingLabel.
    /// </summary>
    public LabelDisplayViewModel OffsetLabel
    {
        get => offsetLabel;
        private set => offsetLabel = value;
    }

    public LabelDisplayViewModel WidthLabel
    {
        get => widthLabel;
        private set => widthLabel = value;
    }

    public LabelDisplayViewModel RateLabel
    {
        get => rateLabel;
        private set => rateLabel = value;
    }

    public LabelDisplayViewModel StepsLabel
    {
        get => stepsLabel;
        private set => stepsLabel = value;
    }

    public LabelDisplayViewModel SmoothingLabel
    {
        get => smoothingLabel;
        private set => smoothingLabel = value;
    }

    /// <summary>
    /// Null unless the constructor got makeShapeCycleLedSwitch set to true.
    /// </summary>
    public LedSwitchAssignerControlViewModel ShapeCycle
    {
        get => shapeCycle;
        private set => shapeCycle = value;
    }

    /// <summary>
    /// Keys are string literals, so renaming a property leaves its key unchanged; most keys equal
    /// the property name, the two exceptions being "BPM" for Bpm and "Meter" for MeterGraph.
    /// </summary>
    public void LoadInScope(AssignerScope assignerScope)
    {
        // The base controls go to the scope in one collection initializer whose entries each pair
        // a child with its key.
        assignerScope.BuildAssignerControls(new()
        {
            { Bpm, "BPM" },
            { NoteValue, "NoteValue" },
            { TempoLink, "TempoLink" },
            { DelayTimeTempo, "DelayTimeTempo" },

            { Offset, "Offset" },
            { Width, "Width" },
            { Rate, "Rate" },
            
            { Sin, "Sin" },
            { Tri, "Tri" },
            { SwLeftRight, "SwLeftRight" },
            { SwRightLeft, "SwRightLeft" },
            { ResetL, "ResetL"},
            { ResetCenterL, "ResetCenterL" },
            { ResetCenterR, "ResetCenterR" },
            { ResetR, "ResetR" },
            { Steps, "Steps" },
            { Smoothing, "Smoothing" },

            { MeterGraph, "Meter" }
        });

        // Checks the same flag that gated creation; without this check the null label properties
        // would be handed to the scope on a panel built without labels.
        if (hasLabels)
        {
            assignerScope.BuildAssignerControls(new()
            {
                { OffsetLabel, "OffsetLabel" },
                { WidthLabel, "WidthLabel" },
                { RateLabel, "RateLabel"},
                { StepsLabel, "StepsLabel" },
                { SmoothingLabel, "SmoothingLabel" }
            });
        }

        if (hasShapeCycle)
        {
            // A single control goes through BuildAssignerControl with its key directly, not
            // through the collection form used above.
            assignerScope.BuildAssignerControl(ShapeCycle, "ShapeCycle");
        }
    }
}
