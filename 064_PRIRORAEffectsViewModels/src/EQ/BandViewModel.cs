/*
 * Models one EQ band: a selectable gain control plus gain and frequency label displays, held as
 * children. When loaded into an assigner scope it registers those three controls under names
 * ending in the band number. It raises Chosen whenever the gain control's select LED turns on; the
 * subscription that does this is made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.EQ
{
    public class BandViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Fixed at construction and appended to every control name, so bands with different
        /// numbers get distinct names.
        /// </summary>
        readonly int _number;
        SelectableRealAssignerControlData _gain;
        LabelDisplayViewModel _gainLabel;
        LabelDisplayViewModel _frequencyLabel;

        public BandViewModel(int number)
        {
            _number = number;
            AddChildren(
                Gain = new SelectableRealAssignerControlData(),
                GainLabel = new LabelDisplayViewModel(),
                FrequencyLabel = new LabelDisplayViewModel());
            // Watches the gain control's select state so that selecting the fader marks this band
            // as chosen.
            Gain.SelectViewModel.PropertyChanged += OnSelectViewModelPropertyChanged;
        }

        public int Number => _number;

        public SelectableRealAssignerControlData Gain
        {
            get => _gain; 
            private set => _gain = value;
        }

        public LabelDisplayViewModel GainLabel
        {
            get => _gainLabel; 
            private set => _gainLabel = value;
        }

        public LabelDisplayViewModel FrequencyLabel
        {
            get => _frequencyLabel; 
            private set => _frequencyLabel = value;
        }

        /// <summary>
        /// Appends the band number to the stem, e.g. stem "EQGainFader" for band 3 gives
        /// "EQGainFader3".
        /// </summary>
        protected string BuildAssignerControlNameSuffix(string assignerControlNameStem)
        {
            return assignerControlNameStem + Number.ToString();
        }

		#region ILoadsInAssignerScope Members

		/// <summary>
		/// Virtual so derived bands can call this first and then register extra controls.
		/// </summary>
		public virtual void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Gain, BuildAssignerControlNameSuffix("EQGainFader")},
                { GainLabel, BuildAssignerControlNameSuffix("EQGainLabel") },
                { FrequencyLabel, BuildAssignerControlNameSuffix("EQFrequencyLabel") }
            });
        }

        #endregion // ILoadsInAssignerScope Members

        #region Event Handlers

        private void OnSelectViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property change on the select view model is ignored.
            if (e.PropertyName != "BoolLedState")
                return;
            // Only the LED turning on raises Chosen; turning it off raises nothing.
            if (Gain.SelectViewModel.BoolLedState)
                OnChosen();
        }

        #endregion // Event Handlers

        public event EventHandler Chosen;

        /// <summary>
        /// Protected so derived bands can raise Chosen from other triggers, such as a command.
        /// </summary>
        protected void OnChosen()
        {
            Chosen?.Invoke(this, EventArgs.Empty);
        }
    }
}
