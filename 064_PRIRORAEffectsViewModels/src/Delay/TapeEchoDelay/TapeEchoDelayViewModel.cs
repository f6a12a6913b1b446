/*
 * Builds the full tape echo view model, which creates the same twelve kinds of parameter as the
 * small-screen model but binds all of them through a single BuildAssignerControls call. The ten
 * real-valued parameters use SelectableRealAssignerControlData rather than the display-and-value
 * type, so nothing is loaded by name pair and no units flag is applied. The constructor registers
 * every control with AddChildren, and LoadInScope passes the same instances, keyed by object, with
 * their names.
 */
namespace PRIRORA.Effects.ViewModels.Delay.TapeEchoDelay
{
    using System.Collections.Generic;

    using NetworkTypes;

    using UIFramework.Assigner;
    using PRIRORA.ViewModel;

    public class TapeEchoDelayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public TapeEchoDelayViewModel()
        {
            // Here the two tempo controls come last in the child list, while the small-screen
            // models add them first.
            this.AddChildren(
                this.BPM = new BPMViewModel(),
                this.NoteValue = new EnumValueAssignerControlViewModel(),
                this.Mix = new SelectableRealAssignerControlData(),
                this.Time = new SelectableRealAssignerControlData(),
                this.Repeats = new SelectableRealAssignerControlData(),
                this.WowAndFlutter = new SelectableRealAssignerControlData(),
                this.Drive = new SelectableRealAssignerControlData(),
                this.Bass = new SelectableRealAssignerControlData(),
                this.Treble = new SelectableRealAssignerControlData(),
                this.OutputGain = new SelectableRealAssignerControlData(),
                this.DelayTimeTempo = new TempoButtonViewModel(),
                this.TempoLink = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// This always returns TapeEcho. It is evaluated on each read, with no backing field and no
        /// setter.
        /// </summary>
        public EffectsRackType EffectType
        {
            get
            {
                return EffectsRackType.TapeEcho;
            }
        }

        public BPMViewModel BPM { get; private set; }

        public EnumValueAssignerControlViewModel NoteValue { get; private set; }
 
        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }

        public TempoButtonViewModel DelayTimeTempo { get; private set; }

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData Time { get; private set; }

        public SelectableRealAssignerControlData Repeats { get; private set; }

        public SelectableRealAssignerControlData WowAndFlutter { get; private set; }

        public SelectableRealAssignerControlData Drive { get; private set; }

        public SelectableRealAssignerControlData Bass { get; private set; }

        public SelectableRealAssignerControlData Treble { get; private set; }

        public SelectableRealAssignerControlData OutputGain { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Every control created in the constructor appears here exactly once. Its name is the
            // bare parameter name with no Bar or Display suffix, except BPM. A repeated key would
            // make the initializer throw ArgumentException.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { this.BPM, "BPM" },
                    { this.NoteValue, "NoteValue" },
                    { this.Mix, "Mix" },
                    { this.Time, "Time" },
                    { this.Repeats, "Repeats" },
                    { this.WowAndFlutter, "WowAndFlutter" },
                    { this.Drive, "Drive" },
                    { this.Bass, "Bass" },
                    { this.Treble, "Treble" },
                    { this.OutputGain, "OutputGain" },
                    { this.DelayTimeTempo, "DelayTimeTempo" },
                    { this.TempoLink, "TempoLink" }
                });
        }
    }
}
