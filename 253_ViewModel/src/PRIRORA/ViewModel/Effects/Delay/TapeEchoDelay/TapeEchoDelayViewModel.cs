/*
 * Holds the full tape echo delay view model. Its twelve child controls are created and registered
 * once in the constructor, and it reports a fixed effect type. LoadInScope passes all twelve to
 * the assigner scope in a single BuildAssignerControls call, each paired with its name. The
 * real-valued parameters here are SelectableRealAssignerControlData, so there is no separate
 * bar/display loading and no units flag.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Delay.TapeEchoDelay
{
    public class TapeEchoDelayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public TapeEchoDelayViewModel()
        {
            // Because each property is assigned inside the argument list, every property is the
            // same object that is registered as a child and later handed to BuildAssignerControls.
            // Adding a parameter needs a new entry here, a property, and a matching dictionary
            // entry in LoadInScope.
            AddChildren(BPM = new BPMViewModel(),
                        NoteValue = new EnumValueAssignerControlViewModel(),
                        Mix = new SelectableRealAssignerControlData(),
                        Time = new SelectableRealAssignerControlData(),
                        Repeats = new SelectableRealAssignerControlData(),
                        WowAndFlutter = new SelectableRealAssignerControlData(),
                        Drive = new SelectableRealAssignerControlData(),
                        Bass = new SelectableRealAssignerControlData(),
                        Treble = new SelectableRealAssignerControlData(),
                        OutputGain = new SelectableRealAssignerControlData(),
                        DelayTimeTempo = new TempoButtonViewModel(),
                        TempoLink = new LedSwitchAssignerControlViewModel());
        }

        #region TapeEchoDelayViewModel

        /// <summary>
        /// Always returns TapeEcho, whatever the state of the children.
        /// </summary>
        public EffectsRackType EffectType { get { return EffectsRackType.TapeEcho; } }

        public BPMViewModel BPM { get; private set; }

        public EnumValueAssignerControlViewModel NoteValue { get; private set; }

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData Time { get; private set; }

        public SelectableRealAssignerControlData Repeats { get; private set; }

        public SelectableRealAssignerControlData WowAndFlutter { get; private set; }

        public SelectableRealAssignerControlData Drive { get; private set; }

        public SelectableRealAssignerControlData Bass { get; private set; }

        public SelectableRealAssignerControlData Treble { get; private set; }

        public SelectableRealAssignerControlData OutputGain { get; private set; }

        public TempoButtonViewModel DelayTimeTempo { get; private set; }

        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }

        /// <summary>
        /// Everything is built in one call. A child created in the constructor but left out of the
        /// dictionary below is still registered as a child, but it is never passed to the scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each key is a distinct instance, so the initializer's Dictionary.Add never throws
            // for a duplicate key. Each string name is passed to the scope alongside its control.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                {
                                                    { BPM, "BPM" },
                                                    { NoteValue, "NoteValue" },
                                                    { Mix, "Mix" },
                                                    { Time, "Time" },
                                                    { Repeats, "Repeats" },
                                                    { WowAndFlutter, "WowAndFlutter" },
                                                    { Drive, "Drive" },
                                                    { Bass, "Bass" },
                                                    { Treble, "Treble" },
                                                    { OutputGain, "OutputGain" },
                                                    { DelayTimeTempo, "DelayTimeTempo" },
                                                    { TempoLink, "TempoLink" }
                                                });
        }

        #endregion
    }
}
