using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.ViewModel.Effects.Delay.MultiTapDelay
{
    /// <summary>
    /// Compact-screen multi-tap delay: the taps are split between a left panel and a right panel,
    /// and up to three page buttons page through them.
    /// </summary>
    public class MultiTapDelaySmallScreenVm : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// The effect type must be Multi2TapDelay, Multi4TapDelay or MultiTapDelay; any other value makes the
        /// constructor throw an ArgumentException.
        /// </summary>
        public MultiTapDelaySmallScreenVm(EffectsRackType effectType, bool valueAndUnitsTextStyledTogether = true)
        {
            EffectType = effectType;
            // The tap count comes from the effect type alone; no count is passed in.
            NumTaps = EffectTypeToNumTaps(EffectType);
            // This flag is stored so that LoadInScope can pass it on to the mix display later.
            this.valueAndUnitsTextStyledTogether = valueAndUnitsTextStyledTogether;

            // All three page buttons are always created, whatever the tap count.
            AddChildren(Mix = new DisplayStringAndRealValueViewModel(),
                        DelayTapLeft = new TapDelaySmallScreenVm(this.valueAndUnitsTextStyledTogether),
                        DelayTapRight = new TapDelaySmallScreenVm(this.valueAndUnitsTextStyledTogether),
                        SelectPageOne = new LedSwitchAssignerControlViewModel(),
                        SelectPageTwo = new LedSwitchAssignerControlViewModel(),
                        SelectPageThree = new LedSwitchAssignerControlViewModel());
        }

        #region Private fields

        private int numTaps;
        private bool valueAndUnitsTextStyledTogether;

        #endregion

        /// <summary>
        /// Gets the image to use for MultiTap6 devices.
        /// </summary>
        public string MultiTap6Image { get { return @"Delay\MultiTapDelay\MTDel-6-57.png"; } }

        /// <summary>
        /// Gets the image to use for MultiTap4 devices.
        /// </summary>
        public string MultiTap4Image { get { return @"Delay\MultiTapDelay\MTDel-4-57.png"; } }

        /// <summary>
        /// Gets the image to use for MultiTap2 devices.
        /// </summary>
        public string MultiTap2Image { get { return @"Delay\MultiTapDelay\MTDel-2-57.png"; } }

        /// <summary>
        /// Gets the mix for this multi tap delay.
        /// </summary>
        public DisplayStringAndRealValueViewModel Mix { get; private set; }

        /// <summary>
        /// Gets the MultiTapDelay view model component for this effects rack for the 
        /// tap delays with assigned numbers first through 4 or 6.
        /// </summary>
        public TapDelaySmallScreenVm DelayTapLeft { get; private set; }

        /// <summary>
        /// Gets the MultiTapDelay view model component for this effects rack for the 
        /// tap delays with assigned numbers 5 and 6 (or N/A if 4 taps are available).
        /// </summary>
        public TapDelaySmallScreenVm DelayTapRight { get; private set; }

        /// <summary>
        /// Gets the first bank of taps command. Along with SelectPageTwo provides a toggle.
        /// </summary>
        public LedSwitchAssignerControlViewModel SelectPageOne { get; private set; }

        /// <summary>
        /// Gets the second bank of taps command. Along with SelectPageOne provides a toggle.
        /// </summary>
        public LedSwitchAssignerControlViewModel SelectPageTwo { get; private set; }

        /// <summary>
        /// Gets the third bank of taps command. (When there are three tap banks).
        /// </summary>
        public LedSwitchAssignerControlViewModel SelectPageThree { get; private set; }

        /// <summary>
        /// Gets the MultiTap Delay effects rack type for this MultiTap Delay.
        /// </summary>
        public EffectsRackType EffectType { get; private set; }

        /// <summary>
        /// Gets the number of taps.
        /// </summary>
        public int NumTaps
        {
            // The setter raises PropertyChanged only when the count changes.
            get { return numTaps; }
            set
            {
                if (value != numTaps)
                {
                    numTaps = value;
                    OnPropertyChanged("NumTaps");
                }
            }
        }

        #region Implementation of ILoadsInAssignerScope

        /// <summary>
        /// Adds the Children of this View-Model in the given Assigner scope, i.e. those 
        /// requiring support Assigning and Naming.   Also adds the Composite - Items-to-View
        /// Control Name and a short Description to each Child added.
        /// </summary>
        /// <param name="assignerScope">The Assigner Scope in which to load</param>
        public void LoadInScope(AssignerScope assignerScope) {
            // The mix binds its value to "Mix" and its text to "MixDisplay", the same names the
            // main view uses.
            this.Mix.LoadInScope(assignerScope, "Mix", "MixDisplay");
            // This is set after the mix is loaded into the scope, and the default of true means
            // the input text already includes its units.
            this.Mix.DisplayString.InputTextIncludesUnits = this.valueAndUnitsTextStyledTogether;
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {this.SelectPageOne,   "SelectPage1"},
                {this.SelectPageTwo,   "SelectPage2"},
                {this.SelectPageThree, "SelectPage3"}
            });

            // The two panels are scoped under "Left" and "Right", so their controls get separate
            // names even though both are the same type.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                {"Left", this.DelayTapLeft},
                {"Right", this.DelayTapRight}
            });
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Gives the number of taps of the respective effect type.
        /// </summary>
        /// <param name="effectType">The effects rack type.</param>
        /// <returns>The number of taps.</returns>
        private int EffectTypeToNumTaps(EffectsRackType effectType)
        {
            // Maps each supported rack type to its tap count, for example Multi4TapDelay gives 4.
            switch (effectType)
            {
                case EffectsRackType.Multi2TapDelay:
                return 2;

                case EffectsRackType.Multi4TapDelay:
                return 4;

                case EffectsRackType.MultiTapDelay:
                return 6;

                // Any other rack type is rejected here, so the view cannot be built for it.
                default:
                    var exceptionMessage = new StringBuilder("EffectsRackType ");
                    exceptionMessage.Append(effectType);
                    exceptionMessage.Append(" not supported");
                    throw new ArgumentException(exceptionMessage.ToString());
            }
        }

        #endregion
    }
}
