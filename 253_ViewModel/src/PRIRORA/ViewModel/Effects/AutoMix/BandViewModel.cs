/*
 * A single numbered band holding a meter, a gain fader and In and Mute switches. LoadInScope binds
 * each control under the "Panel." prefix with the band number appended to its name. For example,
 * band 3 binds to "Meter3", "Fader3", "In3" and "Mute3".
 */
namespace PRIRORA.ViewModel.Effects.AutoMix
{
    using System;
    using System.Collections.Generic;
    using UIFramework.Assigner;
    using UIFramework;

    public class BandViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int MinNumber = 1;

        /// <summary>
        /// Set once at construction, this is the only varying input to the names built by
        /// NumberedName.
        /// </summary>
        private readonly int number;

        public BandViewModel(int number)
        {
            this.number = number;
            AddChildren(new ViewModel[] { Meter = new MeterViewModel(),
                                          Gain = new SelectableRealAssignerControlData(),
                                          In = new LedSwitchAssignerControlViewModel(),
                                          Mute = new LedSwitchAssignerControlViewModel() });
        }

        public int Number { get { return number; } }

        public MeterViewModel Meter { get; private set; }

        public SelectableRealAssignerControlData Gain { get; private set; }

        public LedSwitchAssignerControlViewModel In { get; private set; }

        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            Func<string, string> controlName = NumberedName;
            assignerScope.Extend("Panel.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Meter, controlName("Meter") },
                { Gain, controlName("Fader") },
                { In, controlName("In") },
                { Mute, controlName("Mute") },
            });
        }

        /// <summary>
        /// Only the child references are cleared when disposing. base.Dispose sits in finally so it
        /// still runs if the block above throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Gain = null;
                    Meter = null;
                    In = null;
                    Mute = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The number is appended with no separator, so "Fader" for band 12 becomes "Fader12".
        /// </summary>
        private string NumberedName(string name)
        {
            return string.Format("{0}{1}", name, Number);
        }
    }
}
